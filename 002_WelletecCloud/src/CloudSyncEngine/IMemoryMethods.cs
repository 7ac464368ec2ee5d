using System;

namespace Welletec.Cloud.CloudSyncEngine
{
    /// <summary>
    /// The allocator a native array uses for its block.
    /// </summary>
    public interface IMemoryMethods
    {
        static abstract IntPtr Allocate(int size);

        static abstract IntPtr Reallocate(IntPtr block, int size);

        static abstract void Free(IntPtr block);
    }
}
