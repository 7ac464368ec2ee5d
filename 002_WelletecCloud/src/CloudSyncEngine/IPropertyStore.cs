using System;
using System.Runtime.InteropServices;

namespace Welletec.Cloud.CloudSyncEngine
{
    /// <summary>
    /// Shell property store (propsys.h). Values are given as managed objects and converted to a
    /// PROPVARIANT by <see cref="PropVariantMarshaler"/>.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("886d8eeb-8cf2-4446-8d02-cdba1dbdcf99")]
    public interface IPropertyStore
    {
        uint GetCount();

        PROPERTYKEY GetAt(uint iProp);

        void GetValue(in PROPERTYKEY key, IntPtr pv);

        void SetValue(in PROPERTYKEY key, [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(PropVariantMarshaler))] object value);

        void Commit();
    }
}
