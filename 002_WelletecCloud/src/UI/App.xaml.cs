/*
 * Starts the WPF desktop client and, before any window exists, picks one of several run modes from
 * the command line. Main builds the App, and Init registers core services in the Splat locator and
 * reads the --apm and --clr flags. It then either runs a one-shot metrics post or cleanup and
 * returns, or claims the single-instance name and goes on to logging, crash hooks and full
 * argument parsing. Main enters the dispatcher loop only when Init returns ExitCode.Run, and
 * OnStartup then records session metrics and applies the theme. Crash handling, both exit paths
 * and the cleanup mode all share Cleanup, and _isCleanedUp stops its teardown from running twice.
 */
using Microsoft.Toolkit.Uwp.Notifications;
using Microsoft.Win32;
using Plugin.Settings;
using ReactiveUI;
using Serilog;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Metrics;
using Welletec.Cloud.Data;
using Welletec.Cloud.Metrics;
using Welletec.Cloud.Net;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.SharedModel.Metrics;
using Welletec.Cloud.Tools;
using Welletec.Cloud.UI.Common.Interop;
using Welletec.Cloud.UI.Devices;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.Platform;
using Welletec.Cloud.UI.Resources;
using Welletec.Cloud.UI.Services;
using Welletec.Cloud.UI.Startup;
using Welletec.Cloud.UI.ViewModels;
using Welletec.Cloud.UI.Views;
using Welletec.CrossCutting;
using Welletec.CrossSolution;
using Splat;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.Versioning;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace Welletec.Cloud.UI
{
    public partial class App : Application, IEnableLogger, IEnableMetricsEventManager
    {
        /// <summary>
        /// Resolved in Init, before any mode branch, because startup, crash, exit and metrics
        /// reports all write through it.
        /// </summary>
        private IReportHandler _reportHandler;
        private IPlatform _platform;

        /// <summary>
        /// Stays null until Cleanup resolves it on demand.
        /// </summary>
        private ICloudSyncProvider _cloudSyncProvider;
        /// <summary>
        /// Set only in the --apm path by PostMetricsData.
        /// </summary>
        private APMPublisher _apmPublisher;
        /// <summary>
        /// Set as the last step of Cleanup, so if an earlier step throws, the next call runs the
        /// whole teardown again.
        /// </summary>
        private bool _isCleanedUp = false;

        [STAThread]
        public static void Main()
        {
            // Init returns a code other than Run for a second instance, the --apm and --clr modes,
            // --reset, --resetonly, --dump and exceptions, and Main then returns without a message
            // loop.
            var app = new App();
            if (app.Init() != ExitCode.Run)
                return;

            // With OnExplicitShutdown, closing every window does not end the process; only an
            // explicit Shutdown call does.
            app.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            app.Startup += app.OnStartup;
            app.Exit += app.App_OnExit;
            app.InitializeComponent();
            // The bootstrapper hooks Startup after App.OnStartup, so it registers the container,
            // shows the tray icon and starts MainApplication once the session is set up.
            new AppBootstrapper();
            // Blocks until the application shuts down.
            app.Run();
        }

        /// <summary>
        /// Order matters here: settings must exist before the legacy migration runs, and the
        /// services must be registered before they are resolved. ParseSchedulerCommandLine must run
        /// before the two mode checks that read its flags.
        /// </summary>
        private ExitCode Init()
        {
            try
            {
                NLogConfigurator.Configure(CrossSolutionSettings.LogPath, "InstallerLog");
                CrossSettings.Current = new SettingsImplementation();
                LegacySettingsToJsonMigrationService.Instance.CheckAndMigrateSettings();
                Locator.CurrentMutable.RegisterLazySingleton<IReportHandler, ReportHandler>();
                Locator.CurrentMutable.RegisterLazySingleton<IPlatform, Welletec.Cloud.UI.Platform.Platform>();
                Locator.CurrentMutable.RegisterLazySingleton(() => ClientInfo.Instance);
                Locator.CurrentMutable.RegisterLazySingleton<MouseHook>();
                Locator.CurrentMutable.RegisterLazySingleton<IWindowViewManager, WindowViewManager>();

                _reportHandler = Locator.Current.GetService<IReportHandler>();
                _platform = Locator.Current.GetService<IPlatform>();
                ClientInfo.Instance.AppGlobalId = _platform.GetAppGlobalID();

                ParseSchedulerCommandLine();

                InitLogging();

                if (ClientInfo.Instance.IsAPMPublishOnlyMode)
                {
                    // In publish-only mode, the process exits when AmIFirst reports that the main
                    // instance name is already taken.
                    var needToRun = SingleAppInstance.AmIFirst("Global\\{38FD09E7-23EC-4132-8CC0-31C383BC74DC}_Dalradex Cloud");
                    if (!needToRun)
                    {
                        return ExitCode.SecondInstance;
                    }
                    // The APM-specific name is then checked with AmIFirstOrCreate, so a second
                    // publisher exits as well.
                    needToRun = SingleAppInstance.AmIFirstOrCreate("Global\\{38FD09E7-23EC-4132-8CC0-31C383BC74DC}_Dalradex Cloud APM");
                    if (!needToRun)
                    {
                        return ExitCode.SecondInstance;
                    }
                    // ParseCommandLine is not reached in this mode, so the staging flag is read here.
                    if (Environment.GetCommandLineArgs().Contains("--staging"))
                        CrossSolutionSettings.IsStaging = true;
                    // Blocks until posting finishes. The returned ApmPublisher or Exception code
                    // ends the process without starting any UI.
                    return PostMetricsData().Result;
                }

                if (ClientInfo.Instance.IsCleanupOnlyMode)
                {
                    // Cleanup mode also steps aside while a main instance exists, so it cannot
                    // tear down a running client.
                    var needToRun = SingleAppInstance.AmIFirst("Global\\{38FD09E7-23EC-4132-8CC0-31C383BC74DC}_Dalradex Cloud");
                    if (!needToRun)
                    {
                        return ExitCode.SecondInstance;
                    }

                    return CleanupTask();
                }

                // Any running --apm publisher is stopped before this process claims the main
                // instance name.
                KillAPMPublisherIfRunning();
                if (!SingleAppInstance.AmIFirstOrCreate("Global\\{38FD09E7-23EC-4132-8CC0-31C383BC74DC}_Dalradex Cloud"))
                {
                    // Marked as a manual startup whose third argument is true, unlike the false
                    // written in CreateStartupMetricEvents. The first instance is then signalled.
                    _reportHandler.WriteToReport(new AppStartupReport(Welletec.Cloud.Abstractions.Constants.MANUAL, DateTime.UtcNow, true, ClientInfo.Instance.AppSessionId, ClientInfo.Instance.Version.ToString()), "StartupReport", "startup");
                    SingleAppInstance.RunHandleOnFirstInstance();
                    return ExitCode.SecondInstance;
                }

                // The first instance reacts to later launches by showing the tray toolbar.
                SingleAppInstance.FirstInstanceHandle += ShowSystray;
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Exception occurred while verifying SingleAppInstance");
                return ExitCode.Exception;
            }

            SetWorkingDirectory();
            InitCrashReporting();
            DoInitialLogging();
            InitializeComponent();

            // Parsing the full argument list is the last step and gives the final Run or Stop
            // decision.
            return ParseCommandLine();
        }

        /// <summary>
        /// Only when the APM name is reported taken, it lists the processes that share this
        /// executable's name and kills each one whose command line contains --apm. Every error is
        /// swallowed, so startup continues regardless.
        /// </summary>
        private void KillAPMPublisherIfRunning()
        {
            try
            {
                if (!SingleAppInstance.AmIFirst("Global\\{38FD09E7-23EC-4132-8CC0-31C383BC74DC}_Dalradex Cloud APM"))
                {
                    Process[] others = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
                    for (int i = 0; i < others.Length; i++)
                    {
                        string commandLine = GetCommandLine(others[i]);
                        if (commandLine != null && commandLine.Contains("--apm"))
                        {
                            others[i].Kill();
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Asks WMI for the process's command line by id. It returns null when no row matches or
        /// the CommandLine value is null.
        /// </summary>
        private static string GetCommandLine(Process process)
        {
            using (var searcher = new System.Management.ManagementObjectSearcher(
              "SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + process.Id))
            using (var objects = searcher.Get())
            {
                return objects.Cast<ManagementBaseObject>().SingleOrDefault()?["CommandLine"]?.ToString();
            }
        }

        /// <summary>
        /// Registers the credential, device-protection and secure-storage services only in this
        /// mode, then resolves APMPublisher. It logs how long the post took and returns
        /// ApmPublisher on success or Exception on any failure.
        /// </summary>
        private async Task<ExitCode> PostMetricsData()
        {
            try
            {
                this.Log().Info("Apm Command line args :- Posting unposted metrics data");

                Locator.CurrentMutable.RegisterLazySingleton<ICredentialStore, WindowsCredentialStore>();
                Locator.CurrentMutable.RegisterLazySingleton<IDeviceProtector, HardwareDpapiProvider>();
                Locator.CurrentMutable.RegisterLazySingleton<ISecureStorageService, WindowsSecureStorageService>();
                Locator.CurrentMutable.RegisterLazySingleton<APMPublisher>();
                _apmPublisher = Locator.Current.GetService<APMPublisher>();


                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();
                await _apmPublisher.PostMetricsData(_reportHandler).ConfigureAwait(false);
                stopWatch.Stop();

                this.Log().Info($"time for PostMetricsData :- {stopWatch.Elapsed.TotalMilliseconds}");
                this.Log().Info("Apm Command line args :- Completed posting unposted metrics data");

            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Exception occurred while PostMetricsData from APMPublisher");
                return ExitCode.Exception;
            }

            return ExitCode.ApmPublisher;
        }

        private void InitLogging()
        {
            // Register, not RegisterLazySingleton, so each resolution builds a new wrapper around
            // Serilog's current Log.Logger.
            Locator.CurrentMutable.Register(() => new SerilogFullLogger(Log.Logger), typeof(IFullLogger));
            LogModule.Load();
        }

        private void SetWorkingDirectory()
        {
            // match the filesystem's working directory to the app's working directory
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        }

        private void DoInitialLogging()
        {
            this.Log().Info("App started.");
            this.Log().Info($"Application Version: {Assembly.GetExecutingAssembly().GetName().Version}");
            // Reads the edition and release id from the standard Windows NT CurrentVersion
            // registry key.
            this.Log().Info($"OS Edition: {RegUtil.GetValue(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "EditionID", true)}, " +
                            $"Release: {RegUtil.GetValue(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ReleaseId", true)}");
            this.Log().Info("Application working directory: " + Environment.CurrentDirectory);
        }

        private void InitCrashReporting()
        {
            // Hooks three crash sources: AppDomain, unobserved task and dispatcher exceptions. All
            // of them route to OnCrash with a label naming the source.
            AppDomain.CurrentDomain.UnhandledException += (sender, args) => OnCrash((Exception)args.ExceptionObject, "UnhandledException");
            // Passes the AggregateException's InnerException, not the aggregate itself.
            TaskScheduler.UnobservedTaskException += (sender, args) => OnCrash(args.Exception.InnerException, "UnobservedTaskException");
            DispatcherUnhandledException += (s, e) => OnCrash(e.Exception, "DispatcherUnhandledException");
        }

        private void OnCrash(Exception ex, string message)
        {
            // Only a "pipe has been ended" message arriving as an UnobservedTaskException is
            // dropped. The same message from any other source still produces a crash report.
            if (ex.Message.Contains("The pipe has been ended.") && message == "UnobservedTaskException")
            {
                // ignore irrelevant exceptions
                return;
            }

            // Cleanup's guard makes repeated calls cheap.
            Cleanup();

            var crashReporter = new CrashReporter(_reportHandler);
            crashReporter.CreateCrashDumpAndLaunchCrashReport(ex, message);
        }

        /// <summary>
        /// The session start time and id must be set before CreateStartupMetricEvents, because
        /// every report written there carries them.
        /// </summary>
        private void OnStartup(object sender, StartupEventArgs e)
        {
            ClientInfo.Instance.SessionStartupTime = DateTime.UtcNow;
            ClientInfo.Instance.AppSessionId = Guid.NewGuid();

            CreateStartupMetricEvents();

            SystemParameters.StaticPropertyChanged += this.OnSystemParametersStaticPropertyChanged;
            // Forces software rendering for the whole process.
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            RenderCapability.TierChanged += OnRenderCapability_TierChanged;

            ThemeManager.ApplyTheme();

            // The global mouse hook is skipped while a debugger is attached. The null check covers
            // the case where no MouseHook resolves.
            if (!Debugger.IsAttached)
                Locator.Current.GetService<MouseHook>()?.Install();
        }

        private void CreateStartupMetricEvents()
        {
            // BOOT is used when --boot was parsed, otherwise MANUAL.
            _reportHandler.WriteToReport(new AppStartupReport(ClientInfo.Instance.IsAutoStart ? Welletec.Cloud.Abstractions.Constants.BOOT : Welletec.Cloud.Abstractions.Constants.MANUAL, DateTime.UtcNow, false, ClientInfo.Instance.AppSessionId, ClientInfo.Instance.Version.ToString()), "StartupReport", "startup");
            var systemInfoReport = _platform.GetSystemInfo();
            systemInfoReport.SysInfoDateTime = DateTime.UtcNow;
            systemInfoReport.SessionId = ClientInfo.Instance.AppSessionId;
            systemInfoReport.AppVersion = ClientInfo.Instance.Version.ToString();
            systemInfoReport.Reason = "appstartup";
            // Written with WriteToNewReport, unlike the startup record above, which uses
            // WriteToReport.
            _reportHandler.WriteToNewReport(systemInfoReport, "SystemInfoReport", "startup");
        }

        private void OnRenderCapability_TierChanged(object sender, EventArgs e)
        {
            // WPF keeps the rendering tier in the high word of RenderCapability.Tier, so
            // 0x00020000 >> 16 gives tier 2.
            this.CreateSingleEventInfo(MetricsEvent.RenderMode, true,
                            (MetricsEventProperties.RENDER_MODE, RenderOptions.ProcessRenderMode.ToString()),
                            (MetricsEventProperties.RENDERING_TIER, RenderCapability.Tier >> 16));
        }

        private void ShowSystray(string[] args)
        {
            // Dispatcher.Invoke runs the tray call synchronously on the application's dispatcher
            // thread. The args are not used.
            Dispatcher.Invoke(SystrayManager.ShowToolbarWithPwa);
        }

        /// <summary>
        /// WPF raises the Exit event from base.OnExit, so App_OnExit calls Cleanup again after this
        /// one and finds the guard already set.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            DeleteCleanupTask();
            Cleanup();

            // After a crash the crash reporter has written these records; the quit ones would
            // replace them.
            if (!CrashReporter.IsDumped)
            {
                _reportHandler.WriteToNewReport(new AppShutdownReport("AppShutdownQuit", DateTime.UtcNow, ClientInfo.Instance.AppSessionId, ClientInfo.Instance.Version.ToString()), "ShutdownReport", "quit");
                _reportHandler.WriteToNewReport(new HeartBeatReport(ClientInfo.Instance.AppSessionId, DateTime.UtcNow, "Quit", ClientInfo.Instance.Version.ToString()), "HeartBeatReport", "quit");
                _reportHandler.WriteToNewReport(new SessionTerminatedReport(ClientInfo.Instance.AppSessionId, ClientInfo.Instance.SessionStartupTime, DateTime.UtcNow, "User manually quit", ClientInfo.Instance.Version.ToString()), "SessionTerminatedReport", "quit");
            }
            base.OnExit(e);
        }

        private void OnSystemParametersStaticPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A change to the high-contrast setting re-applies the theme. The check compares the
            // property name with the key's string form.
            if (e.PropertyName == SystemParameters.HighContrastKey.ToString())
            {
                ThemeManager.ApplyTheme();
            }
        }

        /// <summary>
        /// Only arguments starting with "--" are checked, in order and case-sensitively, and
        /// unknown ones are ignored. --reset, --resetonly or --dump stop at once: "--staging
        /// --reset" sets staging and then stops, while "--reset --staging" never sets staging, and
        /// CrashTester is skipped in both cases.
        /// </summary>
        private ExitCode ParseCommandLine()
        {
            var args = Environment.GetCommandLineArgs();

            foreach (var a in args.Where(x => x.StartsWith("--")))
            {
                switch (a)
                {
                    case "--reset":
                    case "--resetonly":
                        ClientInfo.Instance.Reset();
                        return ExitCode.Stop;
                    case "--debugSync":
                        SyncDebugViewModel.IsEnabled = true;
                        break;
                    case "--dump":
                        new JaltaDexDataDumper().DumpLogs(JaltaDexDataDumper.DesktopZipDumpPath);
                        return ExitCode.Stop;
                    case "--staging":
                        CrossSolutionSettings.IsStaging = true;
                        break;
                    case "--boot":
                        ClientInfo.Instance.IsAutoStart = true;
                        break;
                }
            }

            // CrashTester receives the full argument list, including arguments without the "--"
            // prefix.
            CrashTester.CrashAppIfRequested(args);
            return ExitCode.Run;
        }

        private void ParseSchedulerCommandLine()
        {
            var args = Environment.GetCommandLineArgs();
            // Both flags need an exact, case-insensitive match. If both are present, Init handles
            // --apm first.
            ClientInfo.Instance.IsAPMPublishOnlyMode = args.Any(x => x.Equals("--apm", StringComparison.InvariantCultureIgnoreCase));
            ClientInfo.Instance.IsCleanupOnlyMode = args.Any(x => x.Equals("--clr", StringComparison.InvariantCultureIgnoreCase));
        }

        private void App_OnExit(object sender, ExitEventArgs e)
        {
            // Logs the exit code, then runs Cleanup, which does little if OnExit has already run
            // it.
            this.Log().Info("Application Exited with code: {0}", e.ApplicationExitCode);
            Cleanup();
        }

        /// <summary>
        /// ClearBacktrackSystemNotification sits before the guard, so it runs on every call. The
        /// rest runs once: it detaches the system event handlers, stops the listeners if they are
        /// registered, clears the stale registry entry, disposes the mouse hook and releases the
        /// single-instance state.
        /// </summary>
        private void Cleanup()
        {
            _platform.ClearBacktrackSystemNotification();
            if (_isCleanedUp)
                return;
            SystemParameters.StaticPropertyChanged -= this.OnSystemParametersStaticPropertyChanged;
            RenderCapability.TierChanged -= OnRenderCapability_TierChanged;

            Locator.Current.GetService<INetworkEventsListener>()?.Stop();
            Locator.Current.GetService<ISystemEventsListener>()?.Stop();

            // If this process has not resolved a cloud sync provider yet, one is registered and
            // resolved here so the stale registry entry can still be cleared.
            if (_cloudSyncProvider == null)
            {
                Locator.CurrentMutable.RegisterLazySingleton<ICloudSyncProvider, CloudSyncProvider>();
                _cloudSyncProvider = Locator.Current.GetService<ICloudSyncProvider>();
            }

            _cloudSyncProvider.ClearStaleRegistryEntry();

            Locator.Current.GetService<MouseHook>()?.Dispose();


            SingleAppInstance.Dispose();

            _isCleanedUp = true;
        }

        /// <summary>
        /// Handles the --clr mode. It runs the shared teardown, refreshes shell folder windows and
        /// removes the scheduled cleanup task, then returns Cleanup so Main exits.
        /// </summary>
        private ExitCode CleanupTask()
        {
            this.Log().Info("cleanup task triggered");

            Cleanup();
            _platform.RefreshShellFolderWindows(false);
            DeleteCleanupTask();

            return ExitCode.Cleanup;
        }

        /// <summary>
        /// Searches every task folder for a task named CleanupTask and deletes it by its full path.
        /// Delete failures are logged and not rethrown, but errors from creating the TaskService or
        /// from FindTask are not caught here.
        /// </summary>
        private void DeleteCleanupTask()
        {
            using (Microsoft.Win32.TaskScheduler.TaskService ts = new Microsoft.Win32.TaskScheduler.TaskService())
            {
                var cleanupTask = ts.FindTask("CleanupTask", true);
                if (cleanupTask != null)
                {
                    try
                    {
                        ts.RootFolder.DeleteTask(cleanupTask.Path, true);
                    }
                    catch (UnauthorizedAccessException uae)
                    {
                        this.Log().Error("UnauthorizedAccessException during DeleteCleanupTask: {0}", uae.Message);
                    }
                    catch (Exception ex)
                    {
                        this.Log().Error("Exception during DeleteCleanupTask: {0}", ex.Message);
                    }
                }
            }
        }
    }
}
