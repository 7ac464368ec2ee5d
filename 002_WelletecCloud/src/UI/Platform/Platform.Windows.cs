using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Microsoft.Toolkit.Uwp.Notifications;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using Splat;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Metrics;
using Welletec.CrossSolution;
using Action = System.Action;
using Task = System.Threading.Tasks.Task;
using Trigger = Microsoft.Win32.TaskScheduler.Trigger;

#pragma warning disable WPF0001 // System.Windows.ThemeMode is an evaluation API of WPF.

namespace Welletec.Cloud.UI.Platform
{
    /// <summary>
    /// The program's view of Windows: UI thread, shell and Explorer, registry, Task Scheduler,
    /// toast notifications, WMI and power/session events.
    /// </summary>
    public class Platform : IPlatform, IEnableLogger
    {
        private const string CleanupTaskName = "CleanupTask";
        private const string ApmPublishingTaskName = "APMPublishingTask";
        private const string CleanupArgument = "--clr";
        private const string ApmArgument = "--apm";
        private const string BacktrackToastTag = "backtrack";
        private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string UninstallKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

        private const uint SHCNE_UPDATEITEM = 0x00002000;
        private const uint SHCNE_ASSOCCHANGED = 0x08000000;
        private const uint SHCNF_IDLIST = 0x0000;
        private const uint SHCNF_PATHW = 0x0005;

        private static readonly string[] ReservedFileNames =
        {
            "CON", "PRN", "AUX", "NUL",
            "COM1", "COM2", "COM3", "COM4", "COM5", "COM6", "COM7", "COM8", "COM9",
            "LPT1", "LPT2", "LPT3", "LPT4", "LPT5", "LPT6", "LPT7", "LPT8", "LPT9",
        };

        private readonly Subject<SystemEvent> _systemEvents = new Subject<SystemEvent>();
        private Action _backtrackNotificationClick;

        private static string AppName => Path.GetFileNameWithoutExtension(ExecutablePath);

        private static string ExecutablePath => Environment.ProcessPath ?? Process.GetCurrentProcess().MainModule!.FileName;

        public void BeginOnUIThread(Action action)
        {
            Application.Current?.Dispatcher.BeginInvoke(action);
        }

        public void OnUIThread(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }

        /// <summary>
        /// An id of this installation, created once and kept in the user's registry.
        /// </summary>
        public string GetAppGlobalID()
        {
            using var key = Registry.CurrentUser.CreateSubKey($@"Software\{AppName}");
            var id = key.GetValue("AppGlobalId") as string;
            if (string.IsNullOrEmpty(id))
            {
                id = Guid.NewGuid().ToString();
                key.SetValue("AppGlobalId", id);
            }

            return id;
        }

        public SystemInfoReport GetSystemInfo()
        {
            var report = new SystemInfoReport();
            try
            {
                ReadWmi("SELECT Manufacturer, Model FROM Win32_ComputerSystem", o =>
                {
                    report.Make = o["Manufacturer"]?.ToString();
                    report.Model = o["Model"]?.ToString();
                });
                ReadWmi("SELECT SMBIOSBIOSVersion FROM Win32_BIOS", o => report.BiosVersion = o["SMBIOSBIOSVersion"]?.ToString());
                ReadWmi("SELECT Name FROM Win32_Processor", o => report.Processor = o["Name"]?.ToString());
                ReadWmi("SELECT TotalVisibleMemorySize, FreePhysicalMemory, TotalVirtualMemorySize, FreeVirtualMemory FROM Win32_OperatingSystem", o =>
                {
                    // WMI reports these in kilobytes.
                    report.TotalVisibleMemory = Convert.ToUInt64(o["TotalVisibleMemorySize"]) * 1024;
                    report.AvailablePhysicalMemory = Convert.ToUInt64(o["FreePhysicalMemory"]) * 1024;
                    report.TotalVirtualMemory = Convert.ToUInt64(o["TotalVirtualMemorySize"]) * 1024;
                    report.AvailableVirtualMemory = Convert.ToUInt64(o["FreeVirtualMemory"]) * 1024;
                });
                ReadWmi("SELECT Name, DriverVersion, CurrentHorizontalResolution, CurrentVerticalResolution FROM Win32_VideoController", o =>
                {
                    report.DisplayName = o["Name"]?.ToString();
                    report.DisplayDriverVersion = o["DriverVersion"]?.ToString();
                    report.DisplayResolution = $"{o["CurrentHorizontalResolution"]}x{o["CurrentVerticalResolution"]}";
                });
                ReadWmi("SELECT Name, Description FROM Win32_Battery", o =>
                {
                    report.IsBatteryAvailable = true;
                    report.BatteryName = o["Name"]?.ToString();
                    report.BatteryDescription = o["Description"]?.ToString();
                });
                ReadWmi("SELECT ChassisTypes FROM Win32_SystemEnclosure", o =>
                {
                    if (o["ChassisTypes"] is ushort[] types)
                    {
                        report.ChassisType = string.Join(",", types);
                    }
                });
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failure reading the system information.");
            }

            return report;
        }

        public string GetRenderMode()
        {
            return RenderOptions.ProcessRenderMode.ToString();
        }

        public int GetRenderingTier()
        {
            return RenderCapability.Tier >> 16;
        }

        /// <summary>
        /// The installed WebView2 runtime version, or null when there is none.
        /// </summary>
        public string GetWebViewBrowserVersion()
        {
            try
            {
                return CoreWebView2Environment.GetAvailableBrowserVersionString();
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, "No WebView2 runtime found.");
                return null;
            }
        }

        public string GetWebViewAssemblyVersion()
        {
            return typeof(CoreWebView2Environment).Assembly.GetName().Version?.ToString();
        }

        /// <summary>
        /// Free bytes on the drive of the user's profile, where the synced folders live.
        /// </summary>
        public ulong GetFreeDiskSpace()
        {
            var root = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
            return (ulong)new DriveInfo(root!).AvailableFreeSpace;
        }

        /// <summary>
        /// Profile folders that are never offered for backup: system folders and hidden or
        /// tool-owned ones.
        /// </summary>
        public FolderExclusions GetExclusions()
        {
            var exclusions = new FolderExclusions();
            exclusions.Items.AddRange(new[]
            {
                "AppData", "Application Data", "Cookies", "Local Settings", "NetHood", "PrintHood",
                "Recent", "SendTo", "Start Menu", "Templates", "My Documents", "Searches", "Links",
                "Contacts", "Saved Games", "IntelGraphicsProfiles", "MicrosoftEdgeBackups",
            });
            exclusions.ItemsStartWith.AddRange(new[] { ".", "$", "OneDrive", "ntuser", "NTUSER" });
            return exclusions;
        }

        public bool IsValidFileName(string name)
        {
            if (string.IsNullOrWhiteSpace(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return false;
            }

            if (name.EndsWith(".", StringComparison.Ordinal) || name.EndsWith(" ", StringComparison.Ordinal))
            {
                return false;
            }

            var baseName = Path.GetFileNameWithoutExtension(name);
            return !ReservedFileNames.Contains(baseName, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The full client holds the machine-wide application mutex while it runs.
        /// </summary>
        public bool IsMainAppRunning()
        {
            if (Mutex.TryOpenExisting(CrossSolutionSettings.WindowsAppIdentifier, out var mutex))
            {
                mutex.Dispose();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds the program, started with --boot so the start counts as automatic, to the user's Run key, or removes
        /// it. Returns false when the registry cannot be written; <paramref name="isEnabled"/> tells what the Run key
        /// holds.
        /// </summary>
        public bool TryEnableLaunchAtLogon(bool enable, out bool isEnabled)
        {
            try
            {
                using var key = Registry.CurrentUser.CreateSubKey(RunKeyPath);
                if (enable)
                {
                    key.SetValue(AppName, $"\"{ExecutablePath}\" --boot");
                }
                else
                {
                    key.DeleteValue(AppName, false);
                }

                isEnabled = key.GetValue(AppName) != null;
                return true;
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failure changing launch at logon.");
                using var key = Registry.CurrentUser.OpenSubKey(RunKeyPath);
                isEnabled = key?.GetValue(AppName) != null;
                return false;
            }
        }

        /// <summary>
        /// Schedules a cleanup run (--clr) at the next logon. A normal exit deletes the task, so it
        /// only runs after a crash or a kill.
        /// </summary>
        public void InitializeCleanupScheduler()
        {
            RegisterTask(CleanupTaskName, "Cleans up after an unexpected exit.", CleanupArgument,
                new LogonTrigger { UserId = WindowsIdentity.GetCurrent().Name });
        }

        /// <summary>
        /// Schedules the publishing of stored metrics (--apm) every hour.
        /// </summary>
        public void InitializeAPMPublishingScheduler()
        {
            var trigger = new DailyTrigger { StartBoundary = DateTime.Now.AddMinutes(5) };
            trigger.Repetition.Interval = TimeSpan.FromHours(1);
            trigger.Repetition.Duration = TimeSpan.FromDays(1);
            RegisterTask(ApmPublishingTaskName, "Publishes stored metrics.", ApmArgument, trigger);
        }

        public void RemoveDesktopShortcut()
        {
            var shortcutName = AppName + ".lnk";
            foreach (var folder in new[] { Environment.SpecialFolder.DesktopDirectory, Environment.SpecialFolder.CommonDesktopDirectory })
            {
                var shortcut = Path.Combine(Environment.GetFolderPath(folder), shortcutName);
                try
                {
                    if (File.Exists(shortcut))
                    {
                        File.Delete(shortcut);
                    }
                }
                catch (Exception ex)
                {
                    this.Log().Warn(ex, $"Failure removing the desktop shortcut {shortcut}.");
                }
            }
        }

        public void RestartApp()
        {
            Process.Start(new ProcessStartInfo(ExecutablePath) { UseShellExecute = true });
            OnUIThread(() => Application.Current?.Shutdown());
        }

        /// <summary>
        /// Sends the stored metrics, then starts the uninstaller registered for the program and
        /// exits.
        /// </summary>
        public async Task UninstallAsync(IMetricsEventPublisher metricsEventPublisher)
        {
            try
            {
                await metricsEventPublisher.BulkPublish().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failure publishing metrics before uninstall.");
            }

            var uninstallString = FindUninstallString(Registry.CurrentUser) ?? FindUninstallString(Registry.LocalMachine);
            if (string.IsNullOrEmpty(uninstallString))
            {
                this.Log().Error("No uninstaller is registered for the program.");
                return;
            }

            Process.Start(new ProcessStartInfo("cmd.exe", $"/c \"{uninstallString}\"") { UseShellExecute = false, CreateNoWindow = true });
            OnUIThread(() => Application.Current?.Shutdown());
        }

        public void OpenFolder(string path)
        {
            Process.Start(new ProcessStartInfo("explorer.exe", $"\"{path}\"") { UseShellExecute = true });
        }

        public void OpenFolderHighlightFile(string path)
        {
            Process.Start(new ProcessStartInfo("explorer.exe", $"/select,\"{path}\"") { UseShellExecute = true });
        }

        /// <summary>
        /// Closes the Explorer windows showing a folder of that name.
        /// </summary>
        public void CloseFolder(string folderName)
        {
            foreach (var window in GetShellWindows())
            {
                var location = InvokeShell(window, "LocationName", BindingFlags.GetProperty) as string;
                if (string.Equals(location, folderName, StringComparison.OrdinalIgnoreCase))
                {
                    InvokeShell(window, "Quit", BindingFlags.InvokeMethod);
                }
            }
        }

        public void OpenWebPage(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }

        public void CopyToClipboard(string text)
        {
            OnUIThread(() => Clipboard.SetText(text ?? string.Empty));
        }

        public void RefreshExplorer()
        {
            SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Refreshes every open Explorer window, and with <paramref name="notifyAssociationChange"/>
        /// also tells the shell to reload icons and overlays.
        /// </summary>
        public void RefreshShellFolderWindows(bool notifyAssociationChange = false)
        {
            foreach (var window in GetShellWindows())
            {
                InvokeShell(window, "Refresh", BindingFlags.InvokeMethod);
            }

            if (notifyAssociationChange)
            {
                RefreshExplorer();
            }
        }

        public void RefreshFileSystemItemIcon(string path)
        {
            var pathPointer = Marshal.StringToHGlobalUni(path);
            try
            {
                SHChangeNotify(SHCNE_UPDATEITEM, SHCNF_PATHW, pathPointer, IntPtr.Zero);
            }
            finally
            {
                Marshal.FreeHGlobal(pathPointer);
            }
        }

        /// <summary>
        /// Denies (or allows again) the current user creating files and folders in the folder.
        /// </summary>
        public void RestrictCreateItems(string path, bool restrict)
        {
            SetDenyRule(path, FileSystemRights.CreateFiles | FileSystemRights.CreateDirectories, InheritanceFlags.None, restrict);
        }

        /// <summary>
        /// Denies the current user deleting items of the folder, so Explorer cannot take the
        /// originals away and a move out of it leaves them in place, like a copy.
        /// </summary>
        public void ForceExplorerMoveAsCopy(string path)
        {
            SetDenyRule(path, FileSystemRights.Delete | FileSystemRights.DeleteSubdirectoriesAndFiles,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, true);
        }

        public void NotifyError(string title, string message)
        {
            new ToastContentBuilder()
                .AddText(title)
                .AddText(message)
                .Show();
        }

        public void ShowSystemNotificationForBacktrack(string header, string content, Action onClick)
        {
            _backtrackNotificationClick = onClick;
            ToastNotificationManagerCompat.OnActivated -= OnToastActivated;
            ToastNotificationManagerCompat.OnActivated += OnToastActivated;
            new ToastContentBuilder()
                .AddArgument("action", BacktrackToastTag)
                .AddText(header)
                .AddText(content)
                .Show(toast => toast.Tag = BacktrackToastTag);
        }

        public void ClearBacktrackSystemNotification()
        {
            try
            {
                ToastNotificationManagerCompat.History.Remove(BacktrackToastTag);
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, "Failure clearing the backtrack notification.");
            }
        }

        /// <summary>
        /// Sleep, wake-up, log-off and shutdown of Windows, until <see cref="UnsubscribeSystemEvents"/>.
        /// </summary>
        public IObservable<SystemEvent> SubscribeSystemEvents()
        {
            SystemEvents.PowerModeChanged += OnPowerModeChanged;
            SystemEvents.SessionEnding += OnSessionEnding;
            return _systemEvents.AsObservable();
        }

        public void UnsubscribeSystemEvents()
        {
            SystemEvents.PowerModeChanged -= OnPowerModeChanged;
            SystemEvents.SessionEnding -= OnSessionEnding;
        }

        /// <summary>
        /// The tray icon for the state, drawn dark on a light taskbar and light on a dark one.
        /// </summary>
        public static System.Drawing.Icon GetIconFromResource(SystrayIcons icon, ThemeMode themeMode)
        {
            var light = themeMode == ThemeMode.Light;
            switch (icon)
            {
                case SystrayIcons.NormalClone:
                    return light ? Properties.Resources.SystrayBarSyncedIconBlack : Properties.Resources.SystrayBarSyncedIconWhite;
                case SystrayIcons.Uploading:
                case SystrayIcons.Downloading:
                    return light ? Properties.Resources.SystrayBarSyncingIconBlack : Properties.Resources.SystrayBarSyncingIconWhite;
                case SystrayIcons.Warning:
                case SystrayIcons.Error:
                    return light ? Properties.Resources.SystrayBarWarningIconBlack : Properties.Resources.SystrayBarWarningIconWhite;
                default:
                    return light ? Properties.Resources.SystrayBarCloudIconBlack : Properties.Resources.SystrayBarCloudIconWhite;
            }
        }

        public static void ShowErrorMessage(string message, string caption)
        {
            MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        [DllImport("shell32.dll")]
        private static extern void SHChangeNotify(uint eventId, uint flags, IntPtr item1, IntPtr item2);

        private static void ReadWmi(string query, Action<ManagementBaseObject> read)
        {
            using var searcher = new ManagementObjectSearcher(query);
            using var results = searcher.Get();
            foreach (var result in results)
            {
                using (result)
                {
                    read(result);
                }
            }
        }

        private void RegisterTask(string name, string description, string argument, Trigger trigger)
        {
            try
            {
                using var definition = TaskService.Instance.NewTask();
                definition.RegistrationInfo.Description = description;
                definition.Settings.DisallowStartIfOnBatteries = false;
                definition.Settings.StopIfGoingOnBatteries = false;
                definition.Triggers.Add(trigger);
                definition.Actions.Add(new ExecAction(ExecutablePath, argument, Path.GetDirectoryName(ExecutablePath)));
                TaskService.Instance.RootFolder.RegisterTaskDefinition(name, definition);
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, $"Failure scheduling the task {name}.");
            }
        }

        private static string FindUninstallString(RegistryKey root)
        {
            using var uninstall = root.OpenSubKey(UninstallKeyPath);
            if (uninstall == null)
            {
                return null;
            }

            foreach (var subKeyName in uninstall.GetSubKeyNames())
            {
                using var product = uninstall.OpenSubKey(subKeyName);
                if (string.Equals(product?.GetValue("DisplayName") as string, AppName, StringComparison.OrdinalIgnoreCase))
                {
                    return product.GetValue("UninstallString") as string;
                }
            }

            return null;
        }

        private static IEnumerable GetShellWindows()
        {
            var shellType = Type.GetTypeFromProgID("Shell.Application");
            if (shellType == null)
            {
                return Array.Empty<object>();
            }

            var shell = Activator.CreateInstance(shellType);
            return shellType.InvokeMember("Windows", BindingFlags.InvokeMethod, null, shell, null) as IEnumerable ?? Array.Empty<object>();
        }

        private object InvokeShell(object target, string member, BindingFlags flags)
        {
            try
            {
                return target.GetType().InvokeMember(member, flags, null, target, null);
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, $"Shell window call {member} failed.");
                return null;
            }
        }

        private void SetDenyRule(string path, FileSystemRights rights, InheritanceFlags inheritance, bool deny)
        {
            try
            {
                var directory = new DirectoryInfo(path);
                var security = directory.GetAccessControl();
                var rule = new FileSystemAccessRule(WindowsIdentity.GetCurrent().User!, rights, inheritance,
                    PropagationFlags.None, AccessControlType.Deny);
                if (deny)
                {
                    security.AddAccessRule(rule);
                }
                else
                {
                    security.RemoveAccessRuleSpecific(rule);
                }

                directory.SetAccessControl(security);
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, $"Failure changing the access rules of {path}.");
            }
        }

        private void OnToastActivated(ToastNotificationActivatedEventArgsCompat e)
        {
            var arguments = ToastArguments.Parse(e.Argument);
            if (arguments.TryGetValue("action", out var action) && action == BacktrackToastTag && _backtrackNotificationClick != null)
            {
                BeginOnUIThread(_backtrackNotificationClick);
            }
        }

        private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            switch (e.Mode)
            {
                case PowerModes.Suspend:
                    _systemEvents.OnNext(SystemEvent.Sleep);
                    break;
                case PowerModes.Resume:
                    _systemEvents.OnNext(SystemEvent.Wakeup);
                    break;
            }
        }

        private void OnSessionEnding(object sender, SessionEndingEventArgs e)
        {
            _systemEvents.OnNext(e.Reason == SessionEndReasons.Logoff ? SystemEvent.Logoff : SystemEvent.Shutdown);
        }
    }
}
