using System;
using System.Runtime.InteropServices;
using Welletec.Cloud.CloudSyncEngine;
using Xunit;
using static Welletec.Cloud.CloudSyncEngine.CseApi;

namespace Welletec.Cloud.Tests
{
    public class CloudSyncEngineTests
    {
        private class PlaceholderArray : SafeNativeArrayBase<WIN32_FIND_DATA.CF_PLACEHOLDER_CREATE_INFO, HGlobalMemoryMethods>
        {
            public PlaceholderArray() : base(IntPtr.Zero, 0, true, 0)
            {
            }
        }

        [Fact]
        public void StructuresHaveTheNativeLayout()
        {
            if (IntPtr.Size != 8)
            {
                return;
            }
            Assert.Equal(152, Marshal.SizeOf<CF_CALLBACK_INFO>());
            Assert.Equal(136, (int)Marshal.OffsetOf<CF_CALLBACK_INFO>(nameof(CF_CALLBACK_INFO.ProcessInfo)));
            Assert.Equal(48, Marshal.SizeOf<CF_OPERATION_INFO>());
            Assert.Equal(40, (int)Marshal.OffsetOf<CF_FS_METADATA>(nameof(CF_FS_METADATA.FileSize)));
            Assert.Equal(88, Marshal.SizeOf<WIN32_FIND_DATA.CF_PLACEHOLDER_CREATE_INFO>());
            Assert.Equal(40u, CF_OPERATION_PARAMETERS.Create(new CF_OPERATION_PARAMETERS.TRANSFERDATA()).ParamSize);
            Assert.Equal(40u, CF_OPERATION_PARAMETERS.Create(new CF_OPERATION_PARAMETERS.TRANSFERPLACEHOLDERS()).ParamSize);
        }

        [Fact]
        public void Win32ErrorsBecomeFailedResultsKeepingTheirCode()
        {
            var hr = HRESULT.HRESULT_FROM_WIN32(Win32Error.ERROR_ACCESS_DENIED);
            Assert.True(hr.Failed);
            Assert.Equal(0x80070005u, (uint)hr);
            Assert.Equal(5, hr.Code);
            Assert.True(HRESULT.S_OK.Succeeded);
            Assert.Throws<UnauthorizedAccessException>(() => hr.ThrowIfFailed());
        }

        [Fact]
        public void NativeArrayGrowsAndReadsBackItsElements()
        {
            using var array = new PlaceholderArray();
            Assert.Equal(IntPtr.Zero, (IntPtr)array);
            array.Add(new WIN32_FIND_DATA.CF_PLACEHOLDER_CREATE_INFO { RelativeFileName = "a.txt", FileIdentityLength = 4 });
            array.AddRange(new[] { new WIN32_FIND_DATA.CF_PLACEHOLDER_CREATE_INFO { RelativeFileName = "b", FsMetadata = new CF_FS_METADATA { FileSize = 9 } } });

            Assert.Equal(2, array.Count);
            Assert.NotEqual(IntPtr.Zero, (IntPtr)array);
            Assert.Equal("a.txt", array.Elements[0].RelativeFileName);
            Assert.Equal(4u, array.Elements[0].FileIdentityLength);
            Assert.Equal(9, array.Elements[1].FsMetadata.FileSize);
        }

        [Fact]
        public void ProgressIsMarshalledAsAVectorOfUnsignedLongs()
        {
            var marshaler = PropVariantMarshaler.GetInstance(null);
            var pv = marshaler.MarshalManagedToNative(new long[] { 3, 7 });
            try
            {
                Assert.Equal(0x1015, Marshal.ReadInt16(pv));
                Assert.Equal(2, Marshal.ReadInt32(pv, 8));
                Assert.Equal(7, Marshal.ReadInt64(Marshal.ReadIntPtr(pv, 8 + IntPtr.Size), 8));
            }
            finally
            {
                Marshal.FreeCoTaskMem(Marshal.ReadIntPtr(pv, 8 + IntPtr.Size));
                Marshal.FreeCoTaskMem(pv);
            }
        }
    }
}
