using System;
using System.Runtime.InteropServices;
using static Welletec.Cloud.CloudSyncEngine.CseShell32;

namespace Welletec.Cloud.SharedModel.CloudSyncEngine
{
    /// <summary>
    /// Explorer context menu command (shobjidl_core.h); every method returns its HRESULT.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("a08ce4d0-fa25-44ab-b57c-c7b1c323e0b9")]
    public interface IExplorerCommand
    {
        [PreserveSig]
        int GetTitle(IShellItemArray itemArray, [MarshalAs(UnmanagedType.LPWStr)] out string title);

        [PreserveSig]
        int GetIcon(IShellItemArray itemArray, [MarshalAs(UnmanagedType.LPWStr)] out string resourceString);

        [PreserveSig]
        int GetToolTip(IShellItemArray itemArray, [MarshalAs(UnmanagedType.LPWStr)] out string tooltip);

        [PreserveSig]
        int GetCanonicalName(out Guid guid);

        [PreserveSig]
        int GetState(IShellItemArray itemArray, [MarshalAs(UnmanagedType.Bool)] bool okToBeSlow, out EXPCMDSTATE commandState);

        [PreserveSig]
        int Invoke(IShellItemArray itemArray, [MarshalAs(UnmanagedType.Interface)] object bindCtx);

        [PreserveSig]
        int GetFlags(out EXPCMDFLAGS flags);

        [PreserveSig]
        int EnumSubCommands(out IEnumExplorerCommand commandEnum);
    }
}
