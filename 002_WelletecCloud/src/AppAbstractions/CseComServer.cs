using System.Collections.Generic;
using Welletec.Cloud.CloudSyncEngine;
using Welletec.Cloud.SharedModel.CloudSyncEngine;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Registers class objects of this process with COM so the shell can create the client's
    /// handlers (thumbnails) out of process. Registrations are process-wide.
    /// </summary>
    public class CseComServer : IEnableLogger
    {
        private static readonly List<uint> _cookies = new List<uint>();
        private static readonly object _lock = new object();

        public void RegisterClass<T>() where T : new()
        {
            var clsid = typeof(T).GUID;
            var hr = CseOle32.CoRegisterClassObject(clsid, new BasicClassFactory<T>(), CseOle32.CLSCTX_LOCAL_SERVER, CseOle32.REGCLS_MULTIPLEUSE, out var cookie);
            hr.ThrowIfFailed($"Registering class object {clsid} failed.");
            lock (_lock)
            {
                _cookies.Add(cookie);
            }
            this.Log().Info($"Registered class object {clsid}");
        }

        public void UnregisterClassObject()
        {
            lock (_lock)
            {
                foreach (var cookie in _cookies)
                {
                    CseOle32.CoRevokeClassObject(cookie);
                }
                _cookies.Clear();
            }
        }
    }
}
