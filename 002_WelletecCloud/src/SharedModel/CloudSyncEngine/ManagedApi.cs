using System;
using System.Runtime.InteropServices;
using Welletec.Cloud.CloudSyncEngine;
using Microsoft.Win32.SafeHandles;

namespace Welletec.Cloud.SharedModel.CloudSyncEngine
{
  /// <summary>
  /// Native memory array that serves as IntPtr/safe pointer wrapper and also allows for modifications later. Useful for generating native structures without having to manage memory manually.
  /// </summary>
  /// <typeparam name="TElem">Element type.</typeparam>
  public class SafeNativeArray<TElem> : SafeNativeArrayBase<TElem, HGlobalMemoryMethods> where TElem : struct
  {
    /// <summary>
    /// Empty array: zero pointer, zero size, owns its handle, no header.
    /// </summary>
    public SafeNativeArray() : base(IntPtr.Zero, 0, true, 0)
    {
    }

    public SafeNativeArray(TElem[] array, uint headerSize = 0) : base(array, headerSize)
    {
    }

    /// <summary>
    /// The byte size is ElemSize times elementCount, so 4 elements of 16 bytes request 64 bytes.
    /// </summary>
    public SafeNativeArray(int elementCount, uint headerSize = 0) : base((uint)(ElemSize * elementCount), headerSize)
    {
    }

    public SafeNativeArray(IntPtr ptr, int size, bool ownsHandle) : base(ptr, (uint)size, ownsHandle, 0)
    {
    }

    public SafeNativeArray(IntPtr ptr, uint size, bool ownsHandle, uint headerSize, int elementCount, bool readOnly) : base(ptr, size, ownsHandle, headerSize, elementCount, readOnly)
    {
    }

    /// <summary>
    /// Creates array from size in bytes.
    /// </summary>
    public static SafeNativeArray<TElem> FromByteCount(int byteCount)
    {
      // The byte count must split into whole elements. With a 16-byte element, 48 bytes give 3
      // elements and 50 bytes throw.
      if (byteCount % ElemSize != 0)
        throw new ArgumentException($"{nameof(byteCount)} parameter must be a multiple of the size of structure {nameof(TElem)}.");

      return new SafeNativeArray<TElem>(byteCount / ElemSize);
    }
  }

  /// <summary>
  /// Heap of <see cref="CseApi.WIN32_FIND_DATA.CF_PLACEHOLDER_CREATE_INFO"/> objects whose  <see cref="CseApi.WIN32_FIND_DATA.CF_PLACEHOLDER_CREATE_INFO.FileIdentity"/> are allocated in the native heap - used to dispose of native ids easier.
  /// </summary>
  public class SafePlaceHolderList : SafeNativeArray<CseApi.WIN32_FIND_DATA.CF_PLACEHOLDER_CREATE_INFO>
  {
    /// <summary>
    /// Each element's FileIdentity is freed while the elements can still be read, so this runs
    /// before base.Dispose.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (base.Elements != null)
      {
        foreach (CseApi.WIN32_FIND_DATA.CF_PLACEHOLDER_CREATE_INFO ceCreateInfo in base.Elements)
        {
          // Elements whose identity pointer is zero are skipped.
          if (ceCreateInfo.FileIdentity != IntPtr.Zero)
            Marshal.FreeHGlobal(ceCreateInfo.FileIdentity);
        }
      }
      base.Dispose(disposing);
    }
  }
}
