using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Welletec.Cloud.CloudSyncEngine
{
    /// <summary>
    /// A block of native memory holding an optional header followed by an array of marshalled
    /// structures; it can grow as elements are added. Strings the elements hold are marshalled into
    /// native copies, which are freed with the block.
    /// </summary>
    /// <typeparam name="TElem">Element type.</typeparam>
    /// <typeparam name="TMem">Allocator of the block.</typeparam>
    public abstract class SafeNativeArrayBase<TElem, TMem> : SafeHandle
        where TElem : struct
        where TMem : IMemoryMethods
    {
        private readonly uint _headerSize;
        private readonly bool _readOnly;
        private uint _size;
        private int _count;
        private bool _elementsMarshalled;

        protected static int ElemSize => Marshal.SizeOf<TElem>();

        /// <summary>
        /// Wraps an existing block of <paramref name="size"/> bytes.
        /// </summary>
        protected SafeNativeArrayBase(IntPtr ptr, uint size, bool ownsHandle, uint headerSize)
            : this(ptr, size, ownsHandle, headerSize, size > headerSize ? (int)((size - headerSize) / ElemSize) : 0, false)
        {
        }

        protected SafeNativeArrayBase(IntPtr ptr, uint size, bool ownsHandle, uint headerSize, int elementCount, bool readOnly)
            : base(IntPtr.Zero, ownsHandle)
        {
            SetHandle(ptr);
            _size = size;
            _headerSize = headerSize;
            _count = elementCount;
            _readOnly = readOnly;
        }

        /// <summary>
        /// Allocates a zeroed block for the header and <paramref name="byteSize"/> bytes of elements.
        /// </summary>
        protected SafeNativeArrayBase(uint byteSize, uint headerSize)
            : this(IntPtr.Zero, 0, true, headerSize, 0, false)
        {
            Resize(headerSize + byteSize);
            _count = (int)(byteSize / ElemSize);
        }

        protected SafeNativeArrayBase(TElem[] array, uint headerSize)
            : this(IntPtr.Zero, 0, true, headerSize, 0, false)
        {
            AddRange(array);
        }

        public override bool IsInvalid => handle == IntPtr.Zero;

        public int Count => _count;

        /// <summary>
        /// A copy of the elements read back from native memory.
        /// </summary>
        public TElem[] Elements
        {
            get
            {
                var elements = new TElem[_count];
                for (var i = 0; i < _count; i++)
                {
                    elements[i] = Marshal.PtrToStructure<TElem>(ElementAddress(i));
                }
                return elements;
            }
        }

        public void Add(TElem element)
        {
            AddRange(new[] { element });
        }

        public void AddRange(IEnumerable<TElem> elements)
        {
            if (_readOnly)
            {
                throw new InvalidOperationException("The array is read-only.");
            }

            var items = new List<TElem>(elements);
            if (items.Count == 0)
            {
                return;
            }

            var required = _headerSize + (uint)((_count + items.Count) * ElemSize);
            if (required > _size)
            {
                Resize(required);
            }

            foreach (var item in items)
            {
                Marshal.StructureToPtr(item, ElementAddress(_count), false);
                _count++;
            }
            _elementsMarshalled = true;
        }

        public static implicit operator IntPtr(SafeNativeArrayBase<TElem, TMem> array) => array?.handle ?? IntPtr.Zero;

        protected override bool ReleaseHandle()
        {
            if (_elementsMarshalled)
            {
                for (var i = 0; i < _count; i++)
                {
                    Marshal.DestroyStructure<TElem>(ElementAddress(i));
                }
            }
            TMem.Free(handle);
            handle = IntPtr.Zero;
            return true;
        }

        private IntPtr ElementAddress(int index) => handle + (int)_headerSize + index * ElemSize;

        private void Resize(uint size)
        {
            var block = handle == IntPtr.Zero ? TMem.Allocate((int)size) : TMem.Reallocate(handle, (int)size);
            for (var i = _size; i < size; i++)
            {
                Marshal.WriteByte(block, (int)i, 0);
            }
            SetHandle(block);
            _size = size;
        }
    }
}
