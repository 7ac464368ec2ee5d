using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Welletec.Cloud.CloudSyncEngine;
using Welletec.Cloud.Core;
using Welletec.Cloud.SharedModel.CloudSyncEngine;
using Welletec.Cloud.UI.Models;
using Xunit;
using static Welletec.Cloud.CloudSyncEngine.CseApi;

namespace Welletec.Cloud.Tests
{
    /// <summary>
    /// The program's own logic around the Cloud Files calls; the calls themselves need Windows and
    /// fail here, which is where each path under test ends.
    /// </summary>
    public class CloudSyncEngineTests
    {
        private const long MiB = 1024 * 1024;

        [Fact]
        public void EveryCloudActionReachesAHandler()
        {
            var folder = Path.Combine(TestEnvironment.Root, "cse-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (var action in Enum.GetValues<NotifyCloudAction>())
            {
                var request = new NotifyCloud(Path.Combine(folder, action + ".txt"), action);
                var ex = Record.Exception(() => CloudRequestProcessorFactory.ProcessCloudRequest(request));
                Assert.False(ex is KeyNotFoundException, $"{action} has no handler");
            }
        }

        [Fact]
        public void FolderListingsForTheSearchIndexerAndStorageServiceAreAnsweredEmpty()
        {
            var patterns = (string[])typeof(CloudSyncCallbackCenter)
                .GetField("ExcludedProcessesForFetchPlaceholders", BindingFlags.NonPublic | BindingFlags.Static)!
                .GetValue(null)!;
            bool Excluded(string commandLine) => patterns.Any(p => RegularExpressionHelper.Set(commandLine, p));

            Assert.True(Excluded(@"""C:\Windows\system32\SearchProtocolHost.exe"" Global\UsGthrFltPipeMssGthrPipe5_ Global\UsGthrCtrlFltPipeMssGthrPipe5 1 -2147483646 ""Software\Microsoft\Windows Search"""));
            Assert.True(Excluded(@"C:\Windows\system32\svchost.exe -k LocalSystemNetworkRestricted -p -s StorSvc"));
            Assert.False(Excluded(@"C:\Windows\Explorer.EXE"));
            Assert.False(Excluded(@"C:\Windows\system32\svchost.exe -k netsvcs -p -s Schedule"));
        }

        [Fact]
        public void ServerItemsBecomePlaceholdersCarryingTheirIdentity()
        {
            var created = new DateTimeOffset(2024, 5, 1, 10, 0, 0, TimeSpan.Zero);
            var fileId = Guid.NewGuid().ToString();
            var file = new ProjectedFileInfo(fileId, "PC", new Command
            {
                ItemUniqueId = fileId, ServerPath = "/PC/Documents/report.pdf", Size = 1234, VersionCreated = created, Checksum = "c1"
            });
            var folderId = Guid.NewGuid().ToString();
            var folder = new ProjectedFileInfo(folderId, "PC", new Command
            {
                ItemUniqueId = folderId, ServerPath = "/PC/Documents/", Size = 99, VersionCreated = created
            });

            using var infos = new SafePlaceHolderList();
            infos.Add(PlaceHolderExtended.CreatePlaceholderInfo(file));
            infos.Add(PlaceHolderExtended.CreatePlaceholderInfo(folder));
            var fileInfo = infos.Elements[0];
            var folderInfo = infos.Elements[1];

            Assert.Equal("report.pdf", fileInfo.RelativeFileName);
            Assert.Equal(1234, fileInfo.FsMetadata.FileSize);
            // Read back in the platform's own character set (UTF-16 on Windows, where the
            // folder-listing callback reads it as 36 characters).
            Assert.Equal(fileId, Marshal.PtrToStringAuto(fileInfo.FileIdentity));
            Assert.Equal(74u, fileInfo.FileIdentityLength);
            var lastWrite = fileInfo.FsMetadata.BasicInfo.LastWriteTime;
            Assert.Equal(created.ToFileTime(), ((long)lastWrite.dwHighDateTime << 32) | (uint)lastWrite.dwLowDateTime);
            Assert.True(fileInfo.Flags.HasFlag(CF_PLACEHOLDER_CREATE_FLAGS.CF_PLACEHOLDER_CREATE_FLAG_MARK_IN_SYNC));
            Assert.False(((FileAttributes)fileInfo.FsMetadata.BasicInfo.FileAttributes).HasFlag(FileAttributes.Directory));

            Assert.Equal("Documents", folderInfo.RelativeFileName);
            Assert.Equal(0, folderInfo.FsMetadata.FileSize);
            Assert.True(((FileAttributes)folderInfo.FsMetadata.BasicInfo.FileAttributes).HasFlag(FileAttributes.Directory));
        }

        [Fact]
        public void AFetchDataRequestIsAnsweredAndSplitOverItsOwnRange()
        {
            var parameters = new CF_CALLBACK_PARAMETERS();
            parameters.FetchData.RequiredFileOffset = 4 * MiB;
            parameters.FetchData.RequiredLength = 5 * MiB;

            var failed = PlaceHolderExtended.CreateOperationParameters(in parameters, new NTStatus(HRESULT.STATUS_CLOUD_FILE_UNSUCCESSFUL));
            Assert.Equal(4 * MiB, failed.TransferData.Offset);
            Assert.Equal(5 * MiB, failed.TransferData.Length);
            Assert.Equal(HRESULT.STATUS_CLOUD_FILE_UNSUCCESSFUL, (uint)failed.TransferData.CompletionStatus);

            var chunks = DataInfo.Chunk(@"C:\Devices\PC\a.bin", 0, default, default, 4 * MiB, 5 * MiB, @"C:\cache\a").ToList();
            Assert.Equal(new[] { (4 * MiB, 6 * MiB), (6 * MiB, 8 * MiB), (8 * MiB, 9 * MiB) },
                chunks.Select(c => (c.RangeStart, c.RangeEnd)));
        }
    }
}
