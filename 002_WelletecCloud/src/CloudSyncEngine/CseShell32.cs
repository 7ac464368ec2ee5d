using System;
using System.Runtime.InteropServices;

namespace Welletec.Cloud.CloudSyncEngine
{
    /// <summary>
    /// shell32.dll declarations and the shell interfaces the thumbnail handler and context menu
    /// verb use.
    /// </summary>
    public static class CseShell32
    {
        public enum SHCNE : uint
        {
            SHCNE_UPDATEITEM = 0x00002000
        }

        [Flags]
        public enum SHCNF : uint
        {
            SHCNF_PATHW = 0x0005
        }

        public enum SIGDN : uint
        {
            SIGDN_FILESYSPATH = 0x80058000
        }

        public enum WTS_ALPHATYPE : uint
        {
            WTSAT_UNKNOWN = 0,
            WTSAT_RGB = 1,
            WTSAT_ARGB = 2
        }

        public enum EXPCMDSTATE : uint
        {
            ECS_ENABLED = 0,
            ECS_HIDDEN = 0x2
        }

        [Flags]
        public enum EXPCMDFLAGS : uint
        {
            ECF_DEFAULT = 0
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        public static extern void SHChangeNotify(SHCNE wEventId, SHCNF uFlags, string dwItem1, string dwItem2);

        [DllImport("shell32.dll", ExactSpelling = true, EntryPoint = "SHChangeNotify")]
        private static extern void SHChangeNotifyPtr(SHCNE wEventId, SHCNF uFlags, IntPtr dwItem1, IntPtr dwItem2);

        /// <summary>
        /// Notifies the shell with a path held in native memory.
        /// </summary>
        public static void SHChangeNotify(SHCNE wEventId, SHCNF uFlags, SafeCoTaskMemString dwItem1, SafeCoTaskMemString dwItem2)
        {
            SHChangeNotifyPtr(wEventId, uFlags, dwItem1?.DangerousGetHandle() ?? IntPtr.Zero, dwItem2?.DangerousGetHandle() ?? IntPtr.Zero);
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, PreserveSig = false, EntryPoint = "SHCreateItemFromParsingName")]
        [return: MarshalAs(UnmanagedType.Interface)]
        private static extern object SHCreateItemFromParsingName(string pszPath, [MarshalAs(UnmanagedType.Interface)] object pbc, in Guid riid);

        /// <summary>
        /// Creates the shell item of a path as the interface T.
        /// </summary>
        public static T SHCreateItemFromParsingName<T>(string path, object bindContext) where T : class
        {
            return (T)SHCreateItemFromParsingName(path, bindContext, typeof(T).GUID);
        }

        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("43826d1e-e718-42ee-bc55-a1e261c37bfe")]
        public interface IShellItem
        {
            void BindToHandler([MarshalAs(UnmanagedType.Interface)] object pbc, in Guid bhid, in Guid riid, out IntPtr ppv);

            IShellItem GetParent();

            [return: MarshalAs(UnmanagedType.LPWStr)]
            string GetDisplayName(SIGDN sigdnName);

            uint GetAttributes(uint sfgaoMask);

            int Compare(IShellItem psi, uint hint);
        }

        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("7e9fb0d3-919f-4307-ab2e-9b1860310c93")]
        public interface IShellItem2
        {
            void BindToHandler([MarshalAs(UnmanagedType.Interface)] object pbc, in Guid bhid, in Guid riid, out IntPtr ppv);

            IShellItem GetParent();

            [return: MarshalAs(UnmanagedType.LPWStr)]
            string GetDisplayName(SIGDN sigdnName);

            uint GetAttributes(uint sfgaoMask);

            int Compare(IShellItem psi, uint hint);

            [return: MarshalAs(UnmanagedType.Interface)]
            IPropertyStore GetPropertyStore(CseApi.GETPROPERTYSTOREFLAGS flags, in Guid riid);
        }

        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("7f73be3f-fb79-493c-a6c7-7ee14e245841")]
        public interface IInitializeWithItem
        {
            [PreserveSig]
            HRESULT Initialize(IShellItem item, CseApi.STGM mode);
        }

        /// <summary>
        /// The selection an Explorer command is invoked on; the verb reads its items' paths.
        /// </summary>
        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("b63ea76d-1f85-456f-a19c-48159efa858b")]
        public interface IShellItemArray
        {
            void BindToHandler([MarshalAs(UnmanagedType.Interface)] object pbc, in Guid bhid, in Guid riid, out IntPtr ppvOut);

            void GetPropertyStore(int flags, in Guid riid, out IntPtr ppv);

            void GetPropertyDescriptionList(IntPtr keyType, in Guid riid, out IntPtr ppv);

            uint GetAttributes(int attribFlags, uint sfgaoMask);

            uint GetCount();

            IShellItem GetItemAt(uint index);
        }

        /// <summary>
        /// Enumerator of sub-commands; the verbs have none.
        /// </summary>
        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("a88826f8-186f-4987-aade-ea0cef8fbfe8")]
        public interface IEnumExplorerCommand
        {
        }
    }
}
