using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Platform;
using Welletec.CrossCutting;

namespace Welletec.Cloud.Tests
{
    /// <summary>
    /// A host double for any interface the program reaches a host through: every call does
    /// nothing and answers the default (a completed task for async members).
    /// </summary>
    public class HostDouble : DispatchProxy
    {
        public static T Create<T>() where T : class => DispatchProxy.Create<T, HostDouble>();

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            foreach (var p in targetMethod.GetParameters().Where(p => p.IsOut && p.ParameterType.GetElementType().IsValueType))
            {
                args[p.Position] = Activator.CreateInstance(p.ParameterType.GetElementType());
            }
            var type = targetMethod.ReturnType;
            if (type == typeof(Task))
            {
                return Task.CompletedTask;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
            {
                var result = type.GetGenericArguments()[0];
                return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(result)
                    .Invoke(null, new[] { result.IsValueType ? Activator.CreateInstance(result) : null });
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IObservable<>))
            {
                return typeof(System.Reactive.Linq.Observable).GetMethods().First(m => m.Name == "Never" && m.GetParameters().Length == 0)
                    .MakeGenericMethod(type.GetGenericArguments()[0]).Invoke(null, null);
            }
            return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
        }
    }

    /// <summary>Stands in for the Windows shell and UI thread (<see cref="IPlatform"/>): UI work runs inline.</summary>
    public class InlineUiPlatform : HostDouble
    {
        public static IPlatform Create() => DispatchProxy.Create<IPlatform, InlineUiPlatform>();

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            if (targetMethod.Name is nameof(IPlatform.OnUIThread) or nameof(IPlatform.BeginOnUIThread))
            {
                ((Action)args[0])();
            }
            if (targetMethod.Name == nameof(IPlatform.GetExclusions))
            {
                return new FolderExclusions();
            }
            if (targetMethod.Name == nameof(IPlatform.IsValidFileName))
            {
                return args[0] is string name && name.Trim().Length > 0 && name.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) < 0;
            }
            return base.Invoke(targetMethod, args);
        }
    }

    /// <summary>
    /// The shell's known folders (shell32, the host), from CloudFilesHost.c: each is the folder of its name in the
    /// test's home, as Documents is in a Windows profile.
    /// </summary>
    internal static class ShellHost
    {
        private delegate int Handler(nint id, uint flags, nint token, nint path);

        private static readonly Handler Entry = KnownFolderPath;

        [DllImport("libcloudfileshost.so")]
        private static extern void ShellHostSet(Handler handler);

        static ShellHost()
        {
            var library = Path.Combine(AppContext.BaseDirectory, "libcloudfileshost.so");
            NativeLibrary.SetDllImportResolver(typeof(KnownFolders).Assembly,
                (name, assembly, path) => name == "shell32.dll" ? NativeLibrary.Load(library) : IntPtr.Zero);
            ShellHostSet(Entry);
        }

        public static string PathOf(KnownFolder folder) => Path.Combine(TestEnvironment.Root, folder.ToString());

        private static int KnownFolderPath(nint id, uint flags, nint token, nint path)
        {
            var ids = (Dictionary<KnownFolder, Guid>)typeof(KnownFolders).GetField("FolderIds", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var folder = ids.Single(known => known.Value == Marshal.PtrToStructure<Guid>(id)).Key;
            Marshal.WriteIntPtr(path, Marshal.StringToCoTaskMemUni(PathOf(folder)));
            return 0;
        }
    }

    /// <summary>The Windows Credential Manager (the host), kept in memory.</summary>
    public class MemoryCredentialStore : ICredentialStore
    {
        private readonly ConcurrentDictionary<string, byte[]> _store = new();

        public byte[] Read(string targetName) => _store.TryGetValue(targetName, out var data) ? data : null;

        public void Write(string targetName, byte[] data) => _store[targetName] = data;

        public void Delete(string targetName) => _store.TryRemove(targetName, out _);
    }

    /// <summary>DPAPI (the host) without the encryption.</summary>
    public class PlainDeviceProtector : IDeviceProtector
    {
        public byte[] Protect(string clearText) => clearText == null ? null : Encoding.UTF8.GetBytes(clearText);

        public string Unprotect(byte[] cipherData) => cipherData == null ? null : Encoding.UTF8.GetString(cipherData);
    }
}
