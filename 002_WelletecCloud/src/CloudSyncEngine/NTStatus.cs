using System.Runtime.InteropServices;

namespace Welletec.Cloud.CloudSyncEngine
{
    /// <summary>
    /// A kernel status code, laid out as the native 4-byte NTSTATUS.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NTStatus
    {
        private uint _value;

        public NTStatus(uint value)
        {
            _value = value;
        }

        public static explicit operator uint(NTStatus status) => status._value;
    }
}
