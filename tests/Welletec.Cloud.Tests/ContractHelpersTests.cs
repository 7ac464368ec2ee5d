using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Cloud.Abstractions;
using Welletec.CrossCutting;
using Xunit;

namespace Welletec.Cloud.Tests
{
    public class ContractHelpersTests
    {
        public class Sample : Enumeration
        {
            public static readonly Sample First = new Sample(1, nameof(First));
            public static readonly Sample Second = new Sample(2, nameof(Second));

            private Sample(int id, string name)
                : base(id, name)
            {
            }
        }

        [Fact]
        public void Rot13AndBase64RoundTrip()
        {
            Assert.Equal("Uryyb", Rot13.Transform("Hello"));
            var encoded = Rot13.Transform(Base64.Encode(Rot13.Transform("en-US")));
            Assert.Equal("en-US", Rot13.Transform(Base64.Decode(Rot13.Transform(encoded))));
        }

        [Fact]
        public void EnumerationValuesSerializeByIdAndReadBackToTheDeclaredInstances()
        {
            var json = JsonConvertEx.SerializeObject(new List<Sample> { Sample.Second, Sample.First }, new EnumerationJsonConverter<Sample>());
            Assert.Equal("[2,1]", json);

            var read = JsonConvertEx.DeserializeObject(json, new List<Sample>(), new EnumerationJsonConverter<Sample>());
            Assert.Same(Sample.Second, read[0]);
            Assert.Same(Sample.First, read[1]);
            Assert.Same(Sample.First, Enumeration.GetValue<Sample>("first"));
            Assert.Equal(2, Enumeration.GetValues<Sample>().Count);
        }

        [Fact]
        public void JsonConvertExGivesTheDefaultForEmptyOrInvalidText()
        {
            var fallback = new List<Sample>();
            Assert.Same(fallback, JsonConvertEx.DeserializeObject(string.Empty, fallback, new EnumerationJsonConverter<Sample>()));
            Assert.Same(fallback, JsonConvertEx.DeserializeObject("not json", fallback, new EnumerationJsonConverter<Sample>()));
        }

        [Fact]
        public void StorageBarStatesCompareByKindAndAreFreshValues()
        {
            var error = StorageBarState.Error;
            error.IsOverrage = true;
            Assert.Equal(StorageBarState.Error, error);
            Assert.False(StorageBarState.Error.IsOverrage);
            Assert.True(StorageBarState.UnlimitedAndCalculating.IsCalculating);
            Assert.True(StorageBarState.UnlimitedAndCalculating.IsUnlimitedState);
        }

        [Fact]
        public void OnBoardingStatusCountsSkippedAsCompletedButNotAsDeviceAdded()
        {
            Assert.Equal(OnBoardingStatus.Complete, OnBoardingStatus.Completed);
            Assert.True(OnBoardingStatus.Skipped.IsCompleted());
            Assert.False(OnBoardingStatus.Skipped.IsDeviceAdded());
            Assert.True(OnBoardingStatus.Complete.IsDeviceAdded());
            Assert.False(OnBoardingStatus.NotStarted.IsCompleted());
        }

        [Fact]
        public void ServerPathsSplitIntoNameAndParent()
        {
            Assert.Equal(("c", "/a/b"), ServerPathHelper.GetFileNameAndParentPath("/a/b/c"));
            Assert.Equal(("c", "/"), ServerPathHelper.GetFileNameAndParentPath("/c/"));
            Assert.Equal("/a/b/", PathHelper.MakeServerPathTerminated("/a/b"));
        }

        [Fact]
        public void MimeTypesComeFromTheExtension()
        {
            Assert.Equal("image/jpeg", MimeTypesMap.GetMimeType(Path.Combine("folder", "Photo.JPG")));
            Assert.Equal("application/octet-stream", MimeTypesMap.GetMimeType("archive.unknown"));
        }

        [Fact]
        public async Task CancellingOneWaiterLeavesTheSharedSourceRunning()
        {
            var shared = new TaskCompletionSource<bool>();
            using var cancellation = new CancellationTokenSource();
            var cancelled = new CancellableCompletionSource<bool>(shared, cancellation.Token).Task;
            var waiting = new CancellableCompletionSource<bool>(shared, CancellationToken.None).Task;

            cancellation.Cancel();
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => cancelled);
            Assert.False(shared.Task.IsCompleted);

            shared.SetResult(true);
            Assert.True(await waiting);
        }

        [Fact]
        public void DirectorySizesSkipExcludedFoldersAndForceDeleteRemovesReadOnlyFiles()
        {
            var root = Path.Combine(TestEnvironment.Root, "directory-helpers-" + Guid.NewGuid().ToString("N"));
            var nested = Path.Combine(root, "a", "b");
            Directory.CreateDirectory(nested);
            File.WriteAllText(Path.Combine(root, "a", "one.txt"), "123");
            File.WriteAllText(Path.Combine(nested, "two.txt"), "12345");

            DirectoryHelpers.ClearCaches();
            Assert.Equal(8, DirectoryHelpers.GetBackupDirectorySize(root, new HashSet<string>()).Sum(f => f.FileSize));
            Assert.Equal(3, DirectoryHelpers.GetBackupDirectorySize(root, new HashSet<string> { nested }).Sum(f => f.FileSize));

            File.SetAttributes(Path.Combine(root, "a", "one.txt"), FileAttributes.ReadOnly);
            DirectoryHelpers.ForceDeleteAll(root, false, []);
            Assert.False(Directory.Exists(root));
        }
    }
}
