using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Welletec.Cloud.SharedModel.CloudSyncEngine
{
    [ComVisible(true)]
    internal class BasicClassFactory<T> : IClassFactory where T : new()
    {
        static readonly Guid IID_IUnknown = Guid.Parse("00000000-0000-0000-C000-000000000046");

        public void CreateInstance([MarshalAs(UnmanagedType.Interface)] object pUnkOuter, ref Guid riid, out IntPtr ppvObject)
        {
            // Validate arguments and get the requested COM object interface type
            var interfaceType = GetValidatedInterfaceType(typeof(T), ref riid, pUnkOuter);

            // Create a new object of the class we are the factory for
            object newObject = new T();

            // If part of an aggregate (pUnkOuter is non-null) we must create
            // an aggregate wrapper for the new COM object.
            if (pUnkOuter != null)
            {
                newObject = CreateAggregatedObject(pUnkOuter, newObject);
            }

            // Return the newly created object as the requested interface type
            ppvObject = GetObjectAsInterface(newObject, interfaceType);
        }

        public void LockServer([MarshalAs(UnmanagedType.Bool)] bool serverLock)
        {
            // Server lifetime is tracked by the ReferenceManager
            if (serverLock)
                ReferenceManager.LockServer();
            else
                ReferenceManager.UnlockServer();
        }

        private static Type GetValidatedInterfaceType(Type classType, ref Guid riid, object outer)
        {
            // If they're asking for IUnknown, they must want an unknown object back
            if (riid == IID_IUnknown)
                return typeof(Object);

            // Aggregation is only supported when IUnknown is requested
            const int CLASS_E_NOAGGREGATION = unchecked((int)0x80040110);
            if (outer != null)
                throw new COMException(String.Empty, CLASS_E_NOAGGREGATION);

            // Map the requested IID to a class interface type which must
            // be implemented by the class type being instantiated by this factory
            var interfaces = classType.GetInterfaces();
            var requestedIid = riid;
            var requestedInterface = interfaces.FirstOrDefault(@interface => @interface.GUID == requestedIid);
            if (requestedInterface == null)
                throw new InvalidCastException();

            return requestedInterface;
        }

        // Returns the IUnknown pointer when no specific interface was requested, otherwise the requested interface pointer.
        private static IntPtr GetObjectAsInterface(object obj, Type interfaceType)
        {
            if (interfaceType == typeof(object))
                return Marshal.GetIUnknownForObject(obj);

            // Query the object for the requested interface (ignoring ICustomQueryInterface)
            var punk = Marshal.GetComInterfaceForObject(obj, interfaceType, CustomQueryInterfaceMode.Ignore);
            if (punk == IntPtr.Zero)
                throw new InvalidCastException();

            return punk;
        }

        // Aggregate the managed object within the outer object via its IUnknown pointer
        private static object CreateAggregatedObject(object pUnkOuter, object comObject)
        {
            var pUnkOuterPtr = Marshal.GetIUnknownForObject(pUnkOuter);
            try
            {
                return Marshal.GetObjectForIUnknown(Marshal.CreateAggregatedObject(pUnkOuterPtr, comObject));
            }
            finally
            {
                Marshal.Release(pUnkOuterPtr);
            }
        }
    }
}
