using System;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Welletec.Cloud.CloudSyncEngine
{
    /// <summary>
    /// Cloud Files API (cldapi.dll) declarations, laid out as cfapi.h defines them for 64-bit Windows.
    /// </summary>
    public static class CseApi
    {
        private const string CldApi = "cldapi.dll";

        #region Keys

        [StructLayout(LayoutKind.Sequential)]
        public struct CF_CONNECTION_KEY
        {
            public long Internal;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CF_TRANSFER_KEY
        {
            public long Internal;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CF_REQUEST_KEY
        {
            public long Internal;
        }

        #endregion

        #region Enums

        public enum CF_CALLBACK_TYPE : uint
        {
            CF_CALLBACK_TYPE_FETCH_DATA = 0,
            CF_CALLBACK_TYPE_FETCH_PLACEHOLDERS = 3,
            CF_CALLBACK_TYPE_NOTIFY_DELETE = 9,
            CF_CALLBACK_TYPE_NOTIFY_RENAME = 11,
            CF_CALLBACK_TYPE_NONE = 0xffffffff
        }

        [Flags]
        public enum CF_CONNECT_FLAGS : uint
        {
            CF_CONNECT_FLAG_NONE = 0,
            CF_CONNECT_FLAG_REQUIRE_PROCESS_INFO = 0x2,
            CF_CONNECT_FLAG_REQUIRE_FULL_FILE_PATH = 0x4
        }

        [Flags]
        public enum CF_CALLBACK_FETCH_DATA_FLAGS : uint
        {
            CF_CALLBACK_FETCH_DATA_FLAG_NONE = 0,
            CF_CALLBACK_FETCH_DATA_FLAG_EXPLICIT_HYDRATION = 0x2
        }

        public enum CF_OPERATION_TYPE : uint
        {
            CF_OPERATION_TYPE_TRANSFER_DATA = 0,
            CF_OPERATION_TYPE_TRANSFER_PLACEHOLDERS = 4,
            CF_OPERATION_TYPE_ACK_DELETE = 6,
            CF_OPERATION_TYPE_ACK_RENAME = 7
        }

        [Flags]
        public enum CF_OPERATION_TRANSFER_DATA_FLAGS : uint
        {
            CF_OPERATION_TRANSFER_DATA_FLAG_NONE = 0
        }

        [Flags]
        public enum CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAGS : uint
        {
            CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAG_NONE = 0,
            CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAG_DISABLE_ON_DEMAND_POPULATION = 0x2
        }

        [Flags]
        public enum CF_PLACEHOLDER_CREATE_FLAGS : uint
        {
            CF_PLACEHOLDER_CREATE_FLAG_NONE = 0,
            CF_PLACEHOLDER_CREATE_FLAG_DISABLE_ON_DEMAND_POPULATION = 0x1,
            CF_PLACEHOLDER_CREATE_FLAG_MARK_IN_SYNC = 0x2
        }

        [Flags]
        public enum CF_CREATE_FLAGS : uint
        {
            CF_CREATE_FLAG_NONE = 0
        }

        [Flags]
        public enum CF_CONVERT_FLAGS : uint
        {
            CF_CONVERT_FLAG_NONE = 0,
            CF_CONVERT_FLAG_MARK_IN_SYNC = 0x1
        }

        [Flags]
        public enum CF_OPEN_FILE_FLAGS : uint
        {
            CF_OPEN_FILE_FLAG_NONE = 0,
            CF_OPEN_FILE_FLAG_EXCLUSIVE = 0x1,
            CF_OPEN_FILE_FLAG_WRITE_ACCESS = 0x2
        }

        public enum CF_IN_SYNC_STATE : uint
        {
            CF_IN_SYNC_STATE_NOT_IN_SYNC = 0,
            CF_IN_SYNC_STATE_IN_SYNC = 1
        }

        [Flags]
        public enum CF_SET_IN_SYNC_FLAGS : uint
        {
            CF_SET_IN_SYNC_FLAG_NONE = 0
        }

        public enum CF_PIN_STATE : uint
        {
            CF_PIN_STATE_UNSPECIFIED = 0,
            CF_PIN_STATE_EXCLUDED = 3
        }

        [Flags]
        public enum CF_SET_PIN_FLAGS : uint
        {
            CF_SET_PIN_FLAG_NONE = 0,
            CF_SET_PIN_FLAG_RECURSE = 0x1
        }

        [Flags]
        public enum CF_HYDRATE_FLAGS : uint
        {
            CF_HYDRATE_FLAG_NONE = 0
        }

        [Flags]
        public enum CF_DEHYDRATE_FLAGS : uint
        {
            CF_DEHYDRATE_FLAG_NONE = 0
        }

        [Flags]
        public enum CF_UPDATE_FLAGS : uint
        {
            CF_UPDATE_FLAG_NONE = 0,
            CF_UPDATE_FLAG_MARK_IN_SYNC = 0x2,
            CF_UPDATE_FLAG_DEHYDRATE = 0x4
        }

        /// <summary>
        /// FILE_ATTRIBUTE_* values of FILE_BASIC_INFO; SECURITY_ANONYMOUS (0) means no attribute.
        /// </summary>
        [Flags]
        public enum FileFlagsAndAttributes : uint
        {
            SECURITY_ANONYMOUS = 0
        }

        [Flags]
        public enum GETPROPERTYSTOREFLAGS : uint
        {
            GPS_READWRITE = 0x2,
            GPS_VOLATILEPROPERTIESONLY = 0x800
        }

        public enum SYNC_TRANSFER_STATUS : uint
        {
            STS_NONE = 0,
            STS_TRANSFERRING = 0x4
        }

        /// <summary>
        /// Storage access mode the shell passes to IInitializeWithItem.
        /// </summary>
        [Flags]
        public enum STGM : uint
        {
            STGM_READ = 0
        }

        public enum Win32Error : uint
        {
            ERROR_ACCESS_DENIED = 5
        }

        #endregion

        #region Structures

        /// <summary>
        /// 40 bytes as in the native struct (four LARGE_INTEGER times, a DWORD and padding), so the
        /// file size of CF_FS_METADATA lands at offset 40.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 40)]
        public struct FILE_BASIC_INFO
        {
            public System.Runtime.InteropServices.ComTypes.FILETIME CreationTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastAccessTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastWriteTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME ChangeTime;
            public FileFlagsAndAttributes FileAttributes;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CF_FS_METADATA
        {
            public FILE_BASIC_INFO BasicInfo;
            public long FileSize;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CF_FILE_RANGE
        {
            public long StartingOffset;
            public long Length;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CF_PROCESS_INFO
        {
            public uint StructSize;
            public uint ProcessId;
            public IntPtr ImagePathPtr;
            public IntPtr PackageNamePtr;
            public IntPtr ApplicationIdPtr;
            public IntPtr CommandLinePtr;
            public uint SessionId;

            public string CommandLine => Marshal.PtrToStringUni(CommandLinePtr);
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CF_CALLBACK_INFO
        {
            public uint StructSize;
            public CF_CONNECTION_KEY ConnectionKey;
            public IntPtr CallbackContext;
            public IntPtr VolumeGuidNamePtr;
            public IntPtr VolumeDosNamePtr;
            public uint VolumeSerialNumber;
            public long SyncRootFileId;
            public IntPtr SyncRootIdentity;
            public uint SyncRootIdentityLength;
            public long FileId;
            public long FileSize;
            public IntPtr FileIdentity;
            public uint FileIdentityLength;
            public IntPtr NormalizedPathPtr;
            public CF_TRANSFER_KEY TransferKey;
            public byte PriorityHint;
            public IntPtr CorrelationVector;
            public IntPtr ProcessInfo;
            public CF_REQUEST_KEY RequestKey;

            public string VolumeDosName => Marshal.PtrToStringUni(VolumeDosNamePtr);

            public string NormalizedPath => Marshal.PtrToStringUni(NormalizedPathPtr);
        }

        /// <summary>
        /// The callback parameters: ParamSize followed by a union at offset 8.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct CF_CALLBACK_PARAMETERS
        {
            [FieldOffset(0)]
            public uint ParamSize;

            [FieldOffset(8)]
            public FETCHDATA FetchData;

            [FieldOffset(8)]
            public RENAME Rename;

            [StructLayout(LayoutKind.Sequential)]
            public struct FETCHDATA
            {
                public CF_CALLBACK_FETCH_DATA_FLAGS Flags;
                public long RequiredFileOffset;
                public long RequiredLength;
                public long OptionalFileOffset;
                public long OptionalLength;
                public long LastDehydrationTime;
                public uint LastDehydrationReason;
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct RENAME
            {
                public uint Flags;
                public IntPtr TargetPathPtr;

                public string TargetPath => Marshal.PtrToStringUni(TargetPathPtr);
            }
        }

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate void CF_CALLBACK(in CF_CALLBACK_INFO CallbackInfo, in CF_CALLBACK_PARAMETERS CallbackParameters);

        [StructLayout(LayoutKind.Sequential)]
        public struct CF_CALLBACK_REGISTRATION
        {
            public CF_CALLBACK_TYPE Type;
            public CF_CALLBACK Callback;

            /// <summary>
            /// Closes a callback table.
            /// </summary>
            public static readonly CF_CALLBACK_REGISTRATION CF_CALLBACK_REGISTRATION_END = new() { Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_NONE };
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CF_OPERATION_INFO
        {
            public uint StructSize;
            public CF_OPERATION_TYPE Type;
            public CF_CONNECTION_KEY ConnectionKey;
            public CF_TRANSFER_KEY TransferKey;
            public IntPtr CorrelationVector;
            public IntPtr SyncStatus;
            public CF_REQUEST_KEY RequestKey;
        }

        /// <summary>
        /// The operation parameters: ParamSize followed by a union at offset 8 (48 bytes natively).
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 48)]
        public struct CF_OPERATION_PARAMETERS
        {
            [FieldOffset(0)]
            public uint ParamSize;

            [FieldOffset(8)]
            public TRANSFERDATA TransferData;

            [FieldOffset(8)]
            public TRANSFERPLACEHOLDERS TransferPlaceholders;

            [StructLayout(LayoutKind.Sequential)]
            public struct TRANSFERDATA
            {
                public CF_OPERATION_TRANSFER_DATA_FLAGS Flags;
                public NTStatus CompletionStatus;
                public IntPtr Buffer;
                public long Offset;
                public long Length;
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct TRANSFERPLACEHOLDERS
            {
                public CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAGS Flags;
                public NTStatus CompletionStatus;
                public long PlaceholderTotalCount;
                public IntPtr PlaceholderArray;
                public uint PlaceholderCount;
                public uint EntriesProcessed;
            }

            public static CF_OPERATION_PARAMETERS Create(TRANSFERDATA transferData)
            {
                return new CF_OPERATION_PARAMETERS
                {
                    ParamSize = (uint)(8 + Marshal.SizeOf<TRANSFERDATA>()),
                    TransferData = transferData
                };
            }

            public static CF_OPERATION_PARAMETERS Create(TRANSFERPLACEHOLDERS transferPlaceholders)
            {
                return new CF_OPERATION_PARAMETERS
                {
                    ParamSize = (uint)(8 + Marshal.SizeOf<TRANSFERPLACEHOLDERS>()),
                    TransferPlaceholders = transferPlaceholders
                };
            }
        }

        /// <summary>
        /// Holds CF_PLACEHOLDER_CREATE_INFO, the entry of a placeholder listing.
        /// </summary>
        public static class WIN32_FIND_DATA
        {
            [StructLayout(LayoutKind.Sequential)]
            public struct CF_PLACEHOLDER_CREATE_INFO
            {
                [MarshalAs(UnmanagedType.LPWStr)]
                public string RelativeFileName;
                public CF_FS_METADATA FsMetadata;
                public IntPtr FileIdentity;
                public uint FileIdentityLength;
                public CF_PLACEHOLDER_CREATE_FLAGS Flags;
                public HRESULT Result;
                public long CreateUsn;
            }
        }

        #endregion

        #region Functions

        [DllImport(CldApi, CharSet = CharSet.Unicode, ExactSpelling = true)]
        public static extern HRESULT CfConnectSyncRoot(string SyncRootPath, [In] CF_CALLBACK_REGISTRATION[] CallbackTable, IntPtr CallbackContext, CF_CONNECT_FLAGS ConnectFlags, out CF_CONNECTION_KEY ConnectionKey);

        [DllImport(CldApi, ExactSpelling = true)]
        public static extern HRESULT CfDisconnectSyncRoot(CF_CONNECTION_KEY ConnectionKey);

        [DllImport(CldApi, ExactSpelling = true)]
        public static extern HRESULT CfExecute(in CF_OPERATION_INFO OpInfo, ref CF_OPERATION_PARAMETERS OpParams);

        [DllImport(CldApi, CharSet = CharSet.Unicode, ExactSpelling = true)]
        public static extern HRESULT CfCreatePlaceholders(string BaseDirectoryPath, [In, Out] WIN32_FIND_DATA.CF_PLACEHOLDER_CREATE_INFO[] PlaceholderArray, uint PlaceholderCount, CF_CREATE_FLAGS CreateFlags, out uint EntriesProcessed);

        [DllImport(CldApi, ExactSpelling = true)]
        public static extern HRESULT CfConvertToPlaceholder(HFILE FileHandle, IntPtr FileIdentity, uint FileIdentityLength, CF_CONVERT_FLAGS ConvertFlags, out long ConvertUsn, IntPtr Overlapped);

        [DllImport(CldApi, ExactSpelling = true)]
        public static extern HRESULT CfSetInSyncState(HFILE FileHandle, CF_IN_SYNC_STATE InSyncState, CF_SET_IN_SYNC_FLAGS InSyncFlags, IntPtr InSyncUsn);

        [DllImport(CldApi, ExactSpelling = true)]
        public static extern HRESULT CfSetPinState(HFILE FileHandle, CF_PIN_STATE PinState, CF_SET_PIN_FLAGS PinFlags, IntPtr Overlapped);

        [DllImport(CldApi, ExactSpelling = true)]
        public static extern HRESULT CfHydratePlaceholder(HFILE FileHandle, long StartingOffset, long Length, CF_HYDRATE_FLAGS HydrateFlags, IntPtr Overlapped);

        [DllImport(CldApi, ExactSpelling = true)]
        public static extern HRESULT CfDehydratePlaceholder(HFILE FileHandle, long StartingOffset, long Length, CF_DEHYDRATE_FLAGS DehydrateFlags, IntPtr Overlapped);

        [DllImport(CldApi, ExactSpelling = true)]
        public static extern HRESULT CfUpdatePlaceholder(HFILE FileHandle, in CF_FS_METADATA FsMetadata, IntPtr FileIdentity, uint FileIdentityLength, [In] CF_FILE_RANGE[] DehydrateRangeArray, uint DehydrateRangeCount, CF_UPDATE_FLAGS UpdateFlags, ref long UpdateUsn, IntPtr Overlapped = default);

        [DllImport(CldApi, CharSet = CharSet.Unicode, ExactSpelling = true)]
        public static extern HRESULT CfOpenFileWithOplock(string FilePath, CF_OPEN_FILE_FLAGS Flags, out SafeHCFFILE ProtectedHandle);

        [DllImport(CldApi, ExactSpelling = true)]
        public static extern void CfCloseHandle(IntPtr FileHandle);

        [DllImport(CldApi, ExactSpelling = true)]
        public static extern HRESULT CfReportProviderProgress(CF_CONNECTION_KEY ConnectionKey, CF_TRANSFER_KEY TransferKey, long ProviderProgressTotal, long ProviderProgressCompleted);

        #endregion

        #region Helpers

        public static class RegularExpressionHelper
        {
            /// <summary>
            /// True when the input matches the pattern; a null input never matches.
            /// </summary>
            public static bool Set(string input, string pattern)
            {
                return input != null && Regex.IsMatch(input, pattern);
            }
        }

        /// <summary>
        /// Holds a COM object and releases it on dispose.
        /// </summary>
        public sealed class ComReleaser<T> : IDisposable where T : class
        {
            public ComReleaser(T item)
            {
                Item = item;
            }

            public T Item { get; private set; }

            public void Dispose()
            {
                if (Item != null && Marshal.IsComObject(Item))
                {
                    Marshal.ReleaseComObject(Item);
                }
                Item = null;
            }
        }

        public static class ComReleaserFactory
        {
            public static ComReleaser<T> Create<T>(T item) where T : class
            {
                return new ComReleaser<T>(item);
            }
        }

        #endregion
    }
}
