using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.CloudSyncEngine;
using Welletec.Cloud.Core;
using Welletec.Cloud.Net;
using Welletec.Cloud.SharedModel.Services;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.Services;
using Welletec.Cloud.UI.ViewModels;
using Splat;
using Xunit;
using static Welletec.Cloud.CloudSyncEngine.CseApi;

namespace Welletec.Cloud.Tests
{
    /// <summary>
    /// Stands in for the Cloud Files API (cldapi.dll, the host) below the devices folders it serves: placeholders
    /// are made on disk, the callbacks the program registers are fired as the platform fires them, and what
    /// the program answers is kept. Built from CloudFilesHost.c, which hands every call to <see cref="Handle"/>.
    /// </summary>
    internal static class CloudFilesHost
    {
        private delegate int Handler(int function, nint a, nint b, nint c, nint d, nint e, nint f, nint g, nint h, nint i);

        private const int E_FAIL = unchecked((int)0x80004005);
        private static readonly Handler Entry = Handle;
        private static readonly List<string> Served = new();
        private static readonly ConcurrentDictionary<uint, nint> Callbacks = new();
        private static readonly ConcurrentDictionary<long, string> Transfers = new();
        private static readonly ConcurrentDictionary<long, string> Handles = new();
        private static readonly ConcurrentDictionary<string, string> Identities = new();
        public static readonly ConcurrentDictionary<long, int> Answers = new();
        public static readonly ConcurrentQueue<string> Dehydrated = new();
        private static long _next = 1000;

        [DllImport("libcloudfileshost.so")]
        private static extern void CloudFilesHostSet(Handler handler);

        static CloudFilesHost()
        {
            var library = Path.Combine(AppContext.BaseDirectory, "libcloudfileshost.so");
            NativeLibrary.SetDllImportResolver(typeof(CseApi).Assembly,
                (name, assembly, path) => name == "cldapi.dll" ? NativeLibrary.Load(library) : IntPtr.Zero);
            CloudFilesHostSet(Entry);
        }

        public static void Serve(string devicesFolder)
        {
            lock (Served)
            {
                Served.Add(devicesFolder);
            }
        }

        private static bool Serves(string path)
        {
            lock (Served)
            {
                return path != null && Served.Any(path.StartsWith);
            }
        }

        /// <summary>Fires the callback the program registered for <paramref name="type"/> on an item; returns the transfer's key.</summary>
        public static long Fire(CF_CALLBACK_TYPE type, string path, CF_CALLBACK_PARAMETERS parameters, long fileSize = 0)
        {
            var key = Interlocked.Increment(ref _next);
            Transfers[key] = path;
            var process = Marshal.AllocHGlobal(Marshal.SizeOf<CF_PROCESS_INFO>());
            Marshal.StructureToPtr(new CF_PROCESS_INFO { CommandLinePtr = Marshal.StringToHGlobalUni(@"C:\Windows\Explorer.EXE") }, process, false);
            var identity = Identities.GetValueOrDefault(path, string.Empty);
            var info = new CF_CALLBACK_INFO
            {
                StructSize = (uint)Marshal.SizeOf<CF_CALLBACK_INFO>(),
                VolumeDosNamePtr = Marshal.StringToHGlobalUni(string.Empty),
                NormalizedPathPtr = Marshal.StringToHGlobalUni(path),
                FileIdentity = identity.Length == 0 ? IntPtr.Zero : Marshal.StringToHGlobalUni(identity),
                FileIdentityLength = (uint)identity.Length * 2,
                FileSize = fileSize,
                TransferKey = new CF_TRANSFER_KEY { Internal = key },
                RequestKey = new CF_REQUEST_KEY { Internal = key },
                ProcessInfo = process
            };
            Marshal.GetDelegateForFunctionPointer<CF_CALLBACK>(Callbacks[(uint)type])(in info, in parameters);
            return key;
        }

        private static int Handle(int function, nint a, nint b, nint c, nint d, nint e, nint f, nint g, nint h, nint i)
        {
            try
            {
                switch (function)
                {
                    case 0: // CfConnectSyncRoot(path, callback table, context, flags, out key)
                        if (!Serves(Marshal.PtrToStringUni(a))) return E_FAIL;
                        for (var entry = b; (uint)Marshal.ReadInt32(entry) != (uint)CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_NONE; entry += 2 * IntPtr.Size)
                        {
                            Callbacks[(uint)Marshal.ReadInt32(entry)] = Marshal.ReadIntPtr(entry, IntPtr.Size);
                        }
                        Marshal.WriteInt64(e, Interlocked.Increment(ref _next));
                        return 0;
                    case 2: // CfExecute(operation info, operation parameters)
                        return Execute((CF_OPERATION_TYPE)Marshal.ReadInt32(a, 4), Marshal.ReadInt64(a, 16), b);
                    case 3: // CfCreatePlaceholders(base folder, placeholders, count, flags, out processed)
                        var folder = Marshal.PtrToStringUni(a);
                        if (!Serves(folder)) return E_FAIL;
                        Marshal.WriteInt32(e, (int)c);
                        return Create(folder, b, (int)c);
                    case 9: // CfUpdatePlaceholder(handle, metadata, identity, length, ranges, count, flags, ...)
                        if (((CF_UPDATE_FLAGS)(uint)g).HasFlag(CF_UPDATE_FLAGS.CF_UPDATE_FLAG_DEHYDRATE) && Handles.TryGetValue(a, out var dehydrated))
                        {
                            Dehydrated.Enqueue(dehydrated);
                        }
                        return 0;
                    case 10: // CfOpenFileWithOplock(path, flags, out handle)
                        var path = Marshal.PtrToStringUni(a);
                        var handle = Serves(path) && Path.Exists(path) ? Interlocked.Increment(ref _next) : 0;
                        Handles[handle] = path;
                        Marshal.WriteIntPtr(c, (nint)handle);
                        return handle == 0 ? E_FAIL : 0;
                    case 11: // CfCloseHandle(handle)
                        Handles.TryRemove(a, out _);
                        return 0;
                    default:
                        return 0;
                }
            }
            catch (Exception)
            {
                return E_FAIL;
            }
        }

        private static int Execute(CF_OPERATION_TYPE type, long key, nint parameters)
        {
            if (!Transfers.TryGetValue(key, out var path)) return E_FAIL;
            var status = Marshal.ReadInt32(parameters, 12);
            if (type == CF_OPERATION_TYPE.CF_OPERATION_TYPE_TRANSFER_DATA && status == 0)
            {
                var data = new byte[Marshal.ReadInt64(parameters, 32)];
                Marshal.Copy(Marshal.ReadIntPtr(parameters, 16), data, 0, data.Length);
                var written = File.GetLastWriteTime(path);
                using (var file = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                {
                    file.Seek(Marshal.ReadInt64(parameters, 24), SeekOrigin.Begin);
                    file.Write(data);
                }
                // Hydration keeps the placeholder's metadata.
                File.SetLastWriteTime(path, written);
            }
            if (type == CF_OPERATION_TYPE.CF_OPERATION_TYPE_TRANSFER_PLACEHOLDERS && status == 0)
            {
                Create(path, Marshal.ReadIntPtr(parameters, 24), Marshal.ReadInt32(parameters, 32));
            }
            Answers[key] = status;
            return 0;
        }

        private static int Create(string folder, nint placeholders, int count)
        {
            var result = 0;
            var size = Marshal.SizeOf<WIN32_FIND_DATA.CF_PLACEHOLDER_CREATE_INFO>();
            for (var n = 0; n < count; n++)
            {
                var info = Marshal.PtrToStructure<WIN32_FIND_DATA.CF_PLACEHOLDER_CREATE_INFO>(placeholders + n * size);
                var path = Path.Combine(folder, info.RelativeFileName);
                if (Path.Exists(path))
                {
                    result = unchecked((int)0x800700B7);
                    continue;
                }
                if (((FileAttributes)info.FsMetadata.BasicInfo.FileAttributes).HasFlag(FileAttributes.Directory))
                {
                    Directory.CreateDirectory(path);
                }
                else
                {
                    using (var file = File.Create(path))
                    {
                        file.SetLength(info.FsMetadata.FileSize);
                    }
                    var time = info.FsMetadata.BasicInfo.LastWriteTime;
                    File.SetLastWriteTime(path, DateTime.FromFileTime(((long)time.dwHighDateTime << 32) | (uint)time.dwLowDateTime));
                }
                // The platform hands the identity back in its own character set.
                Identities[path] = Marshal.PtrToStringAuto(info.FileIdentity);
            }
            return result;
        }
    }

    /// <summary>
    /// The devices folder (another device's files as placeholders, hydration, free up space, thumbnails and the
    /// cloud drive) through the program's own Cloud Files callbacks, with the Cloud Files API doubled.
    /// </summary>
    [Collection("Locator")]
    public class DevicesFolderTests : IClassFixture<CloudServerFixture>
    {
        private static readonly CancellationToken None = CancellationToken.None;
        private const string OtherPc = "OTHER-PC";
        private const string Ann = "/C/Users/ann";

        private sealed class Devices
        {
            public TestSession Session;
            public string Folder;
            public DehydrationService Dehydration;
        }

        /// <summary>
        /// A backup root of the other device as its desktop client creates it: at its local path
        /// C:\Users\ann\<paramref name="name"/>, marked as the root backup folder.
        /// </summary>
        private static async Task CreateBackupRoot(TestSession s, string name)
        {
            foreach (var (folder, parent) in new[] { ("C", "/"), ("Users", "/C"), ("ann", "/C/Users") })
            {
                await s.Sync.Client.CreateFolder(OtherPc, null, folder, parent);
            }
            await s.Sync.Client.CreateFolder(OtherPc, null, name, Ann, new Dictionary<string, string> { ["Is-Root-Backup-Folder"] = "true" });
        }

        /// <summary>
        /// Signs in with another device holding C:\Users\ann\Photos\p1.jpg, then joins the devices folder as
        /// <see cref="SyncMetadataState"/> does, with the program's services registered as its container does.
        /// </summary>
        private static async Task<Devices> StartDevicesFolder(Func<TestSession, Task> onServer)
        {
            var cloudFiles = (IVirtualFilesystem)Activator.CreateInstance(typeof(SyncDataContext).Assembly.GetType("Welletec.Cloud.UI.Models.VirtualFilesystem"),
                new object[] { HostDouble.Create<ICloudSyncProvider>() });
            var s = await TestSessions.Start("dev-", cloudFiles);
            await s.Sync.Client.CreateRepository(OtherPc, new Dictionary<string, string> { ["deviceType"] = "DESKTOP" }, None);
            await CreateBackupRoot(s, "Photos");
            await s.Sync.Client.UploadFile(OtherPc, null, Ann + "/Photos/p1.jpg", new MemoryStream("p1-pixels"u8.ToArray()), None);
            await onServer(s);
            await s.Sync.ServerMetadata.SynchronizeRepositoriesMetadata(await s.Sync.ServerMetadata.GetRepositoriesFromServer(None), None);

            var hydration = new HydrationService(s.Sync, cloudFiles);
            var dehydration = new DehydrationService(s.Sync, cloudFiles, new AppSettings());
            var handler = new CloudRemoteServerHandler(s.Sync, hydration, dehydration);
            Locator.CurrentMutable.RegisterConstant(s.App);
            Locator.CurrentMutable.RegisterConstant<ICloudRemoteServerHandler>(handler);
            Locator.CurrentMutable.RegisterConstant<ICloudSyncCallbackCenter>(new CloudSyncCallbackCenter(s.Sync, handler));
            Locator.CurrentMutable.RegisterConstant<IDownStreamFolderNotify>(new DownStreamFolderNotify(handler, s.App, Locator.Current.GetService<IMetricsEventManager>()));
            Locator.CurrentMutable.RegisterConstant<IHydrationProgressService>(new HydrationProgressService());
            Locator.CurrentMutable.RegisterConstant<IThumbnailConnector>(new ThumbnailConnector());

            var devices = s.App.UserSettings.DevicesFolderPath;
            Directory.CreateDirectory(devices);
            CloudFilesHost.Serve(devices);
            await cloudFiles.InitializeMetadataProxy(s.Sync, null, null);
            cloudFiles.Initialize(devices, false);
            await cloudFiles.Start();
            await cloudFiles.UpdateBackingDataStore();
            await hydration.Start();
            dehydration.Start();
            return new Devices { Session = s, Folder = devices, Dehydration = dehydration };
        }

        private static CF_CALLBACK_PARAMETERS Fetch(long length) => new()
        {
            FetchData = { Flags = CF_CALLBACK_FETCH_DATA_FLAGS.CF_CALLBACK_FETCH_DATA_FLAG_EXPLICIT_HYDRATION, RequiredLength = length }
        };

        [Fact]
        public async Task ADevicesFoldersAreBrowsedAsFoldersAndFilesAddedLaterAppearAsFilesThatOpen()
        {
            var d = await StartDevicesFolder(_ => Task.CompletedTask);
            var photos = Path.Combine(d.Folder, OtherPc, "Photos");
            // The folders are there once the store update has ended.
            Assert.True(Directory.Exists(photos));
            // The device's folder shows its backup roots by name, not the drive path they lie at.
            Assert.False(Directory.Exists(Path.Combine(d.Folder, OtherPc, "C")));
            CloudFilesHost.Fire(CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_FETCH_PLACEHOLDERS, photos, default);
            Assert.True(File.Exists(Path.Combine(photos, "p1.jpg")));

            // Items the server gets later come with the next metadata sync of the pass.
            var s = d.Session;
            // Larger than one transfer chunk, so the placeholder is filled in several pieces.
            var content = Enumerable.Range(0, DataInfo.GetChunkSize() + 3).Select(i => (byte)(i % 251)).ToArray();
            await s.Sync.Client.UploadFile(OtherPc, null, Ann + "/Photos/p2.jpg", new MemoryStream(content), None);
            await CreateBackupRoot(s, "Videos");
            await s.Sync.ServerMetadata.SynchronizeRepositoriesMetadata(await s.Sync.ServerMetadata.GetRepositoriesFromServer(None), None);
            await s.Sync.VirtualFilesystem.UpdateBackingDataStore();
            var p2 = Path.Combine(photos, "p2.jpg");
            await TestSessions.WaitFor(() => File.Exists(p2) && Directory.Exists(Path.Combine(d.Folder, OtherPc, "Videos")));
            CloudFilesHost.Fire(CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_FETCH_DATA, p2, Fetch(content.Length), content.Length);
            await TestSessions.WaitFor(() => File.ReadAllBytes(p2).SequenceEqual(content));
            d.Dehydration.Shutdown();
            s.Sync.Shutdown();
        }

        [Fact]
        public async Task OpeningADeviceFileFillsItsPlaceholderWhichThenServesItsThumbnailAndFreesUpSpace()
        {
            var d = await StartDevicesFolder(_ => Task.CompletedTask);
            var s = d.Session;
            var photos = Path.Combine(d.Folder, OtherPc, "Photos");
            var p1 = Path.Combine(photos, "p1.jpg");
            await TestSessions.WaitFor(() => Directory.Exists(photos));
            CloudFilesHost.Fire(CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_FETCH_PLACEHOLDERS, photos, default);

            var transfer = CloudFilesHost.Fire(CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_FETCH_DATA, p1, Fetch(9), 9);
            await TestSessions.WaitFor(() => CloudFilesHost.Answers.ContainsKey(transfer));
            Assert.Equal(0, CloudFilesHost.Answers[transfer]);
            Assert.Equal("p1-pixels", await File.ReadAllTextAsync(p1));
            Assert.Equal(FileState.Hydrated, (await s.Sync.ServerMetadata.GetStoredItem(OtherPc, Ann + "/Photos/p1.jpg")).Item2.FileState);

            using (var thumbnail = await ThumbnailProviderConnector.Instance.GetThumbnailsAsync(96, p1))
            {
                Assert.Equal("p1-pixels", await new StreamReader(thumbnail).ReadToEndAsync());
            }

            // Free up space: the file was opened a day ago and not since.
            File.SetLastAccessTime(p1, DateTime.Now.AddDays(-1));
            File.SetLastWriteTime(p1, DateTime.Now.AddDays(-1));
            await d.Dehydration.ClearTempFiles(None);
            await TestSessions.WaitFor(async () => (await s.Sync.ServerMetadata.GetStoredItem(OtherPc, Ann + "/Photos/p1.jpg")).Item2.FileState == FileState.Dehydrated);
            Assert.Contains(p1, CloudFilesHost.Dehydrated);
            d.Dehydration.Shutdown();
            s.Sync.Shutdown();
        }

        [Fact]
        public async Task TheCloudDriveAllowsRenamesAndDownloadAllBringsItsTopLevelFile()
        {
            var name = "notes-" + Guid.NewGuid().ToString("N") + ".txt";
            var d = await StartDevicesFolder(async s =>
            {
                // The shared drive as another device made it and put a file at its top level.
                var drive = new RepositoryRecord { Name = Constants.DEVICE_TYPE_VDRIVE, DeviceType = Constants.DEVICE_TYPE_VDRIVE, DisplayName = "V-Drive" };
                await s.Sync.Client.CreateRepository(drive.Name, drive.GetDvAttributes(), None);
                await s.Sync.Client.UploadFile(drive.Name, null, "/" + name, new MemoryStream("notes"u8.ToArray()), None);
            });
            await TestSessions.WaitFor(() => File.Exists(Path.Combine(d.Folder, Constants.DEVICE_TYPE_VDRIVE_DISPLAYTEXT, name)));

            // The platform hands callbacks Windows paths.
            CF_CALLBACK_PARAMETERS Rename(string target) => new() { Rename = { TargetPathPtr = Marshal.StringToHGlobalUni(d.Folder + target) } };
            var inDrive = CloudFilesHost.Fire(CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_NOTIFY_RENAME, d.Folder + @"\V-Drive\" + name, Rename(@"\V-Drive\renamed.txt"));
            var inDevice = CloudFilesHost.Fire(CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_NOTIFY_RENAME, d.Folder + @"\OTHER-PC\Photos", Rename(@"\OTHER-PC\Pictures"));
            Assert.Equal(0, CloudFilesHost.Answers[inDrive]);
            Assert.Equal(unchecked((int)0x80070005), CloudFilesHost.Answers[inDevice]);

            var service = new DownloadRepoService(d.Session.Sync, HostDouble.Create<IPathResolver>());
            var (status, completed, failed) = await service.DownloadAllContentByRepository(new DeviceViewModel { Name = Constants.DEVICE_TYPE_VDRIVE }, new CancellationTokenSource());
            Assert.Equal((DownloadServiceStatus.Success, 1, 0), (status, completed, failed));
            Assert.Equal("notes", await File.ReadAllTextAsync(Path.Combine(ClientInfo.Instance.DefaultDownloadsPath, name)));
            d.Dehydration.Shutdown();
            d.Session.Sync.Shutdown();
        }
    }
}
