using System;
using System.Runtime.InteropServices;

namespace Welletec.Cloud.CloudSyncEngine
{
    /// <summary>
    /// Converts the values the client writes to the shell into a native PROPVARIANT: a long array
    /// becomes VT_VECTOR | VT_UI8, an enum value VT_UI4.
    /// </summary>
    public class PropVariantMarshaler : ICustomMarshaler
    {
        private const ushort VT_UI4 = 19;
        private const ushort VT_UI8 = 21;
        private const ushort VT_VECTOR = 0x1000;

        /// <summary>
        /// vt and three reserved words, then the 16-byte value union.
        /// </summary>
        private const int ValueOffset = 8;
        private static readonly int PropVariantSize = 8 + 2 * IntPtr.Size;

        private static readonly PropVariantMarshaler Instance = new PropVariantMarshaler();

        public static ICustomMarshaler GetInstance(string cookie) => Instance;

        public IntPtr MarshalManagedToNative(object managedObj)
        {
            var pv = Marshal.AllocCoTaskMem(PropVariantSize);
            for (var i = 0; i < PropVariantSize; i++)
            {
                Marshal.WriteByte(pv, i, 0);
            }

            switch (managedObj)
            {
                case long[] values:
                    var elems = Marshal.AllocCoTaskMem(values.Length * sizeof(long));
                    Marshal.Copy(values, 0, elems, values.Length);
                    Marshal.WriteInt16(pv, 0, unchecked((short)(VT_VECTOR | VT_UI8)));
                    Marshal.WriteInt32(pv, ValueOffset, values.Length);
                    Marshal.WriteIntPtr(pv, ValueOffset + IntPtr.Size, elems);
                    break;
                case Enum value:
                    Marshal.WriteInt16(pv, 0, unchecked((short)VT_UI4));
                    Marshal.WriteInt32(pv, ValueOffset, unchecked((int)Convert.ToUInt32(value)));
                    break;
                default:
                    Marshal.FreeCoTaskMem(pv);
                    throw new ArgumentException($"No PROPVARIANT conversion for {managedObj?.GetType().Name ?? "null"}.");
            }
            return pv;
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
            CseOle32.PropVariantClear(pNativeData);
            Marshal.FreeCoTaskMem(pNativeData);
        }

        public object MarshalNativeToManaged(IntPtr pNativeData) => throw new NotSupportedException();

        public void CleanUpManagedData(object managedObj)
        {
        }

        public int GetNativeDataSize() => -1;
    }
}
