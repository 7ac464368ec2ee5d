using System;
using System.Runtime.InteropServices;

namespace Welletec.Cloud.CloudSyncEngine
{
    /// <summary>
    /// A COM/Win32 result code, laid out as the native 4-byte HRESULT.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct HRESULT
    {
        public static readonly HRESULT S_OK = new HRESULT(0);
        public static readonly HRESULT E_NOTIMPL = new HRESULT(unchecked((int)0x80004001));
        public static readonly HRESULT E_FAIL = new HRESULT(unchecked((int)0x80004005));

        public const uint STATUS_SUCCESS = 0;
        public const uint STATUS_CLOUD_FILE_INVALID_REQUEST = 0xC000CF0B;
        public const uint STATUS_CLOUD_FILE_UNSUCCESSFUL = 0xC000CF12;

        private const int FACILITY_WIN32 = 7;

        public int _value;

        public HRESULT(int value)
        {
            _value = value;
        }

        public bool Succeeded => _value >= 0;

        public bool Failed => _value < 0;

        /// <summary>
        /// The low 16 bits: the Win32 error of an HRESULT built from one.
        /// </summary>
        public int Code => _value & 0xFFFF;

        /// <summary>
        /// Throws the exception that matches a failed result; returns the result otherwise.
        /// </summary>
        public HRESULT ThrowIfFailed(string message = null)
        {
            if (Failed)
            {
                throw message == null ? Marshal.GetExceptionForHR(_value) : new COMException(message, _value);
            }
            return this;
        }

        public static HRESULT HRESULT_FROM_WIN32(CseApi.Win32Error error)
        {
            var code = (uint)error;
            return (int)code <= 0 ? (int)code : unchecked((int)((code & 0x0000FFFF) | (FACILITY_WIN32 << 16) | 0x80000000));
        }

        public static implicit operator HRESULT(int value) => new HRESULT(value);

        public static implicit operator int(HRESULT hr) => hr._value;

        public static explicit operator uint(HRESULT hr) => unchecked((uint)hr._value);

        public override string ToString() => $"0x{_value:X8}";
    }
}
