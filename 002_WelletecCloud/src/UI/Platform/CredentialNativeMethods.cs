/*
 * Wraps the Win32 Credential Manager calls in advapi32 so callers read, write and delete generic
 * credentials by target name without touching the raw imports. A read hands back a native pointer
 * that the caller must later release through FreeCredential. A write takes a caller-built
 * CREDENTIAL whose blob memory the caller owns.
 */
using System;
using System.Runtime.InteropServices;


namespace Welletec.Cloud.UI.Platform
{
    internal static class CredentialNativeMethods
    {
        /// <summary>
        /// Values of the Win32 CRED_TYPE_GENERIC and CRED_PERSIST_LOCAL_MACHINE constants; the
        /// second keeps a written credential for later logon sessions on this machine.
        /// </summary>
        internal const int CredTypeGeneric = 1;
        internal const int CredPersistLocalMachine = 2;

        /// <summary>
        /// Field order and types must match the native CREDENTIALW layout, because the marshaller
        /// maps the struct field by field; the strings marshal as wide-character pointers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct CREDENTIAL
        {
            public Int32 Flags;
            public Int32 Type;
            public string TargetName;
            public string Comment;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastWritten;
            public Int32 CredentialBlobSize;
            public IntPtr CredentialBlob;
            public Int32 Persist;
            public Int32 AttributeCount;
            public IntPtr Attributes;
            public string TargetAlias;
            public string UserName;
        }

        [DllImport("advapi32.dll", EntryPoint = "CredWriteW", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        private static extern bool CredWrite(ref CREDENTIAL credential, Int32 flags);

        [DllImport("advapi32.dll", EntryPoint = "CredReadW", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        private static extern bool CredRead(string target, Int32 type, Int32 reservedFlag, out IntPtr credentialPtr);

        [DllImport("advapi32.dll", EntryPoint = "CredDelete", SetLastError = true)]
        private static extern bool CredDelete(string target, Int32 type, Int32 flags);

        [DllImport("advapi32.dll", EntryPoint = "CredFree")]
        private static extern void CredFree(IntPtr cred);

        internal static bool WriteCredential(ref CREDENTIAL credential) => CredWrite(ref credential, 0);

        internal static bool ReadCredential(string target, out IntPtr credPtr) 
            => CredRead(target, CredTypeGeneric, 0, out credPtr);

        internal static bool DeleteCredential(string target) => CredDelete(target, CredTypeGeneric, 0);

        internal static void FreeCredential(IntPtr ptr) => CredFree(ptr);

    }
}
