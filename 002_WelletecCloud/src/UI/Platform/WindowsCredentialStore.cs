/*
 * Stores and fetches raw byte blobs as generic Windows credentials keyed by target name, using the
 * native wrappers. Read copies the credential blob into a managed array and frees the native
 * record. Write stages the bytes in unmanaged memory only for the duration of the write. Failures
 * other than a missing item on read surface as Win32Exception.
 */
using Splat;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;


namespace Welletec.Cloud.UI.Platform
{
    internal class WindowsCredentialStore : ICredentialStore, IEnableLogger
    {
        public byte[] Read(string targetName)
        {
            IntPtr ptr = IntPtr.Zero;
            if (!CredentialNativeMethods.ReadCredential(targetName, out ptr))
            {
                // The error code is taken straight after the failed call, before any other call
                // can overwrite the last Win32 error.
                int lastError = Marshal.GetLastWin32Error();
                if (lastError == 1168) // ERROR_NOT_FOUND
                {
                    this.Log().Info("Failure loading Secure Storage: item not found");
                    return null;
                }
                throw new Win32Exception(lastError);
            }

            try
            {
                var cred = Marshal.PtrToStructure<CredentialNativeMethods.CREDENTIAL>(ptr);
                // An entry with no blob or a nonpositive size reads as null, the same result as a
                // missing item.
                if (cred.CredentialBlob == IntPtr.Zero || cred.CredentialBlobSize <= 0)
                    return null;

                // For a 16-byte blob, 16 bytes are copied out before the finally block frees the
                // native record, so the returned array stays valid.
                byte[] data = new byte[cred.CredentialBlobSize];
                Marshal.Copy(cred.CredentialBlob, data, 0, data.Length);
                return data;
            }
            finally
            {
                if (ptr != IntPtr.Zero)
                    CredentialNativeMethods.FreeCredential(ptr);
            }
        }

        public void Write(string targetName, byte[] data)
        {
            IntPtr blobPtr = IntPtr.Zero;
            try
            {
                blobPtr = Marshal.AllocCoTaskMem(data.Length);
                Marshal.Copy(data, 0, blobPtr, data.Length);

                var cred = new CredentialNativeMethods.CREDENTIAL
                {
                    Type = CredentialNativeMethods.CredTypeGeneric,
                    TargetName = targetName,
                    CredentialBlobSize = (Int32)data.Length,
                    CredentialBlob = blobPtr,
                    Persist = CredentialNativeMethods.CredPersistLocalMachine,
                    UserName = Environment.UserName
                };

                if (!CredentialNativeMethods.WriteCredential(ref cred))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            finally
            {
                if (blobPtr != IntPtr.Zero) Marshal.FreeCoTaskMem(blobPtr);
                // The caller's array is zeroed even when the write fails, so its contents cannot
                // be used after this call.
                Array.Clear(data, 0, data.Length); // Zero memory in managed array
            }
        }

        public void Delete(string targetName)
        {
            if (!CredentialNativeMethods.DeleteCredential(targetName))
                throw new Win32Exception(Marshal.GetLastWin32Error());
        }
    }
}
