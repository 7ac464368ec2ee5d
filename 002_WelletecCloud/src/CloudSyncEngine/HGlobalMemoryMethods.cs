using System;
using System.Runtime.InteropServices;

namespace Welletec.Cloud.CloudSyncEngine
{
    /// <summary>
    /// Process heap memory through AllocHGlobal / ReAllocHGlobal / FreeHGlobal.
    /// </summary>
    public class HGlobalMemoryMethods : IMemoryMethods
    {
        public static IntPtr Allocate(int size) => Marshal.AllocHGlobal(size);

        public static IntPtr Reallocate(IntPtr block, int size) => Marshal.ReAllocHGlobal(block, size);

        public static void Free(IntPtr block) => Marshal.FreeHGlobal(block);
    }
}
