/*
 * Forces a garbage collection on a timer and relays reference-count and server-lock notifications
 * as static events. GcReferencesCleaner calls GC.Collect every ten seconds, first ten seconds
 * after construction, until disposed. Each ReferenceManager method raises its one matching event,
 * and does nothing when no handler is attached.
 */
using System;
using System.Threading;

namespace Welletec.Cloud.SharedModel.CloudSyncEngine
{
  internal class GcReferencesCleaner : IDisposable
  {
    private const int CheckIntervalMs = 10000;

    private readonly Timer timer;

    public GcReferencesCleaner()
    {
      // The callback runs on a thread-pool thread, so collections happen in the background;
      // Dispose stops further ticks.
      timer = new Timer(_ =>
      {
        GC.Collect();
      }, null, CheckIntervalMs, CheckIntervalMs);
    }

    public void Dispose() => timer.Dispose();
  }

  internal static class ReferenceManager
  {
    public static event ReferenceEventHandler ObjectCreated;

    public static event ReferenceEventHandler ObjectDestroyed;

    public static event ReferenceEventHandler ServerLocked;

    public static event ReferenceEventHandler ServerUnlocked;

    public static void AddObjectReference()
    {
      ObjectCreated?.Invoke();
    }

    public static void ReleaseObjectReference()
    {
      ObjectDestroyed?.Invoke();
    }

    public static void LockServer()
    {
      ServerLocked?.Invoke();
    }

    public static void UnlockServer()
    {
      ServerUnlocked?.Invoke();
    }
  }
}
