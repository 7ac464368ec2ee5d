using System.Runtime.InteropServices;

namespace Welletec.Cloud.CloudSyncEngine
{
    /// <summary>
    /// A shell property key: format id and property id.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PROPERTYKEY
    {
        public global::System.Guid fmtid;
        public uint pid;

        public PROPERTYKEY(global::System.Guid fmtid, uint pid)
        {
            this.fmtid = fmtid;
            this.pid = pid;
        }

        /// <summary>
        /// Keys of the System.* property namespace (propkey.h).
        /// </summary>
        public static class System
        {
            /// <summary>
            /// System.SyncTransferStatus, a VT_UI4 of SYNC_TRANSFER_STATUS flags.
            /// </summary>
            public static readonly PROPERTYKEY SyncTransferStatus = new PROPERTYKEY(new global::System.Guid(0xfceff153, 0xe839, 0x4cf3, 0xa9, 0xe7, 0xea, 0x22, 0x83, 0x20, 0x94, 0xb8), 103);
        }
    }
}
