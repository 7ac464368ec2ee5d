using Microsoft.Win32;
using System;
using System.Linq;
using Splat;

namespace Welletec.Cloud.SharedModel.CloudSyncEngine.Helpers
{
  /// <summary>
  /// Registry helper helps us to manage the application registry during installation or uninstallation or hiding our folder from file explorer.
  /// </summary>
  public class RegistryHelper : IEnableLogger
  {
    private static readonly string ClsidKeyPathFormat = @"SOFTWARE\Classes\CLSID\{0}";

    private static readonly string LocalServer32PathFormat = ClsidKeyPathFormat + @"\LocalServer32";

    private static readonly string SyncRootPathFormat = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\SyncRootManager\{0}";

    private static readonly string ClassesRootClsidFormat = @"CLSID\{0:B}";

    private static readonly string ClassesRootWow6432ClsidFormat = @"Wow6432Node\CLSID\{0:B}";

    private static readonly string ClassesRootPackagedComClsidFormat = @"PackagedCom\ClassIndex\{0:B}";

    private const string _favouriteBarIcon = @"Resources\CseIcons\cse-context-icon.ico";

    private static IFullLogger Log() => Locator.Current.GetService<IFullLogger>();

    /// <summary>
    /// Method to un-register a given COM Handler from Classes registry path.
    /// </summary>
    /// <param name="handlerClsid">CLSID of the Dll we want to Unregister.</param>
    public static void UnregisterHandler(Guid handlerClsid)
    {
      // Braced, upper-case GUID, the same form RegisterHandler writes. A missing key is not an
      // error.
      string keyName = handlerClsid.ToString("B").ToUpper();
      var fullPath = string.Format(ClsidKeyPathFormat, keyName);
      Registry.CurrentUser.DeleteSubKeyTree(fullPath, throwOnMissingSubKey: false);
    }

    /// <summary>
    /// Register the handler under the sync root's SyncRootManager key and, optionally, its COM server's LocalServer32 key.
    /// </summary>
    /// <param name="syncRootId">Sync Root ID</param>
    /// <param name="handlerName">User-friendly name to register the COM Server by.</param>
    /// <param name="handlerGuid">Unique Guid of the registration instance of the build (Dll).</param>
    /// <param name="shellExtensionsComServerExePath">[Optional] Register shell extension COM Server resources to attribute its icons, names and version to the COM Server.</param>
    public static void RegisterHandler(string syncRootId, string handlerName, Guid handlerGuid, string shellExtensionsComServerExePath = null)
    {
      string keyName = handlerGuid.ToString("B").ToUpper();

      // The SyncRootManager key is opened, not created, so the sync root must already exist.
      using (var clsidKey = GetRegistryKey(string.Format(SyncRootPathFormat, syncRootId)))
      {
        // The value name is handlerName and its data is the braced GUID string.
        clsidKey.SetValue(handlerName, keyName);
      }

      // If need to register shell extension COM Server, create "LocalServer32" key
      if (shellExtensionsComServerExePath is not null)
      {
        var localServer32KeyFullPath = string.Format(LocalServer32PathFormat, keyName);

        // HKCU\SOFTWARE\Classes is merged into HKEY_CLASSES_ROOT, so this registers the server for
        // the current user only.
        using var localServer32Key = Registry.CurrentUser.CreateSubKey(localServer32KeyFullPath);
        localServer32Key.SetValue(null, shellExtensionsComServerExePath); // e.g. HKEY_CLASSES_ROOT\CLSID\{...}\LocalServer32@=<ShellExtensionsComServerExePath>
      }
    }

    // Checks whether a handler GUID is already registered on the machine.
    public static bool IsHandlerRegistered(Guid handlerGuid, bool checkPackagedCom = false)
    {
      using var rootKey = Registry.ClassesRoot;

      // Try different paths about where the handler might be registered.
      var code = rootKey.OpenSubKey(string.Format(ClassesRootClsidFormat, handlerGuid)) ??
                 rootKey.OpenSubKey(string.Format(ClassesRootWow6432ClsidFormat, handlerGuid)) ??
                 (checkPackagedCom ? rootKey.OpenSubKey(string.Format(ClassesRootPackagedComClsidFormat, handlerGuid)) : null);
      // Only existence matters, so the opened key is disposed straight away.
      if (code is not null)
      {
        code.Dispose();
        return true;
      }
      return false;
    }

    /// <summary>
    /// Retrieve the root registry hive for the application - LocalMachine in the operating system's registry view.
    /// </summary>
    public static RegistryKey GetRegistryKey() => GetRegistryKey(null);

    /// <summary>
    /// Retrieve the registry key for the given path cascaded under the application registry hive.
    /// </summary>
    /// <param name="keyPath">Given path to where we want to open the registry hive.</param>
    public static RegistryKey GetRegistryKey(string keyPath)
    {
      // Uses the 64-bit view on 64-bit Windows so a 32-bit process is not redirected to
      // Wow6432Node. A null or empty path returns the base key itself. Otherwise the subkey is
      // opened writable, and a missing subkey gives null.
      var registryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);
      return string.IsNullOrEmpty(keyPath) ? registryKey : registryKey.OpenSubKey(keyPath, true);
    }

    /// <summary>
    /// Read a value from the registry key at the given path.
    /// </summary>
    /// <param name="keyPath">Registry key path.</param>
    /// <param name="keyName">Registry key name.</param>
    public static object GetRegistryValue(string keyPath, string keyName) => GetRegistryKey(keyPath).GetValue(keyName);

    /// <summary>
    /// Hide synchronization root which is registered with Windows 10 or Windows 11 for the use of Cloud Sync Engine and cause File Explorer to no longer keep track of it or open it.
    /// </summary>
    /// <param name="synrootPath">Microsoft defined syncroot path.</param>
    /// <param name="checkPackagedCom">Whether to also look in the packaged COM class index.</param>
    public static void HideSyncRoot(string synrootPath, bool checkPackagedCom = false)
    {
      using var syncRootManagerKey = GetRegistryKey(string.Format(SyncRootPathFormat, synrootPath));
      // Without a NamespaceCLSID there is nothing to unpin, and the method does nothing.
      var value = syncRootManagerKey.GetValue("NamespaceCLSID");
      Log().Debug($"NamespaceCLSID value:{value}");
      if (value != null)
      {
        const string classesRootClsidFormat = @"CLSID\{0:B}";
        const string classesRootWow6432ClsidFormat = @"Wow6432Node\CLSID\{0:B}";
        const string classesRootPackagedComClsidFormat = @"PackagedCom\ClassIndex\{0:B}";
        // The stored value must parse as a GUID, or the Guid constructor throws.
        var namespaceClsid = new Guid(value.ToString());

        using var rootKey = Registry.ClassesRoot;

        // Try different paths about where the handler might be registered.
        var registryKey2 = rootKey.OpenSubKey(string.Format(classesRootClsidFormat, namespaceClsid), true) ??
                   rootKey.OpenSubKey(string.Format(classesRootWow6432ClsidFormat, namespaceClsid), true) ??
                   (checkPackagedCom ? rootKey.OpenSubKey(string.Format(classesRootPackagedComClsidFormat, namespaceClsid), true) : null);

        Log().Debug($"registryKey2 value:{registryKey2}");
        if (registryKey2 != null)
        {
          Log().Debug($"Entered registryKey2 value");
          // Checked for null first because ToString is called on the same value below.
          if (registryKey2.GetValue("System.IsPinnedToNamespaceTree") != null)
          {
            Log().Debug($"Entered IsPinnedToNamespaceTree value");
            // A non-numeric value parses to 0 and is left untouched. Only exactly 1 is rewritten.
            int.TryParse(registryKey2.GetValue("System.IsPinnedToNamespaceTree").ToString(), out int isPinnedValue);
            if (isPinnedValue == 1)
            {
              // Setting 0 removes the folder from Explorer's navigation pane. This needs the key
              // opened writable, as above.
              Log().Debug($"Changed IsPinnedToNamespaceTree value");
              //added to hide the folder that we sync to cloud from the file explorer navigation panel
              registryKey2.SetValue("System.IsPinnedToNamespaceTree", 0);
              Log().Debug($"Completed!!!! IsPinnedToNamespaceTree value");
            }
          }
        }
      }
    }

    // Register the sync root's namespace CLSID under the NonEnum policies key
    public static void RegisterSyncRootUnderPolicies(string synrootPath, bool checkPackagedCom = false)
    {
      var keyPath = string.Format(SyncRootPathFormat, synrootPath);
      try
      {
        using var syncRootManagerKey = GetRegistryKey(keyPath);
        var targetValue = syncRootManagerKey.GetValue("NamespaceCLSID");
        if (targetValue is not null)
        {
          // A NonEnum value named by the CLSID with data 1 hides that namespace item for the
          // current user.
          const string targetPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\NonEnum";
          using var targetRegistry = Registry.CurrentUser.OpenSubKey(targetPath, true);
          // The NonEnum key is never created. When it is absent, nothing is written.
          if (targetRegistry is null)
          {
            return;
          }

          // The CLSID string is used exactly as stored, so unregistering must match it without
          // regard to case.
          targetRegistry.SetValue(targetValue.ToString(), 1);
          targetRegistry.Close();
        }
      }
      catch (Exception exception)
      {
        // Errors are logged and not rethrown, so the caller continues.
        Log().Error(exception, "Exception occured registering syncroot to policy in registry " + synrootPath);
      }
    }

    //Revert Policies for the registry once we uninstall the app
    public static void UnRegisterSyncRootUnderPolicies(string synrootPath)
    {
      try
      {
        using var syncRootManagerKey = GetRegistryKey(string.Format(SyncRootPathFormat, synrootPath));
        // No sync-root key means there is nothing to revert.
        if (syncRootManagerKey is null)
        {
          return;
        }

        var clsIdValue = syncRootManagerKey.GetValue("NamespaceCLSID");
        if (clsIdValue is not null)
        {
          const string targetPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\NonEnum";
          using var targetRegistry = Registry.CurrentUser.OpenSubKey(targetPath, true);
          // Compared ignoring case; only the first matching value name is deleted.
          var keyName = targetRegistry.GetValueNames().Where(k => string.Equals(k, clsIdValue.ToString(), System.StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
          if (keyName is null)
          {
            return;
          }

          targetRegistry.DeleteValue(keyName);
        }

      }
      catch (Exception exception)
      {
        // As with registration, failures are only logged.
        Log().Error(exception, "Exception occured un-registering syncroot to policy in registry " + synrootPath);
      }
    }
  }
}
