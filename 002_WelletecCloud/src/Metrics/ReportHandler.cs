/*
 * Stores metrics reports as JSON text files under a per-app data folder and later turns them into
 * metrics events. A write first calls CreateUniqueReportFile, which makes a subfolder named after
 * the report, picks a fresh file name and stores both in fields. WriteToReportFile then serializes
 * the report into that file. PublishReport walks the subfolders and sends each known folder name
 * to a matching publisher. Each publisher reads every file in its folder, deserializes it to its
 * report type, raises one event per file and deletes the file. Failures while writing a report or
 * handling a single file are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

using Newtonsoft.Json;

using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Metrics;
using Welletec.Cloud.Net.AppEnvironment.Production;
using Welletec.CrossCutting;

using Splat;

namespace Welletec.Cloud.Metrics
{
    /// <summary>
    /// The folder name a report is written under must match a case in PublishReport exactly, or its
    /// files are never published.
    /// </summary>
    public class ReportHandler : IEnableMetricsEventManager, IEnableLogger, IReportHandler
    {
        /// <summary>
        /// Root folder that holds one subfolder per report name. It is set once in the constructor
        /// and reused by every write and publish.
        /// </summary>
        private string _appDataPath;
        /// <summary>
        /// Shared between the two write steps: CreateUniqueReportFile sets it and WriteToReportFile
        /// reads it. A write must therefore create the file name immediately before writing.
        /// </summary>
        private string? _directoryPath;
        /// <summary>
        /// Set together with _directoryPath for the current write. It is overwritten by the next
        /// write on this instance.
        /// </summary>
        private string? _uniqueFileName;
        /// <summary>
        /// Maps a report name to the file name last written for it by WriteToNewReport. It lives
        /// only in memory, so a new instance starts empty and does not know about files left by an
        /// earlier run.
        /// </summary>
        private Dictionary<string, string>? _previousWrittenFileNames;

        /// <summary>
        /// The app name has its spaces removed. For example, an AppName of "My App" gives a folder
        /// named "MyApp-Data" with a "Report" subfolder inside it.
        /// </summary>
        public ReportHandler()
        {
            var config = new ClientInfoConfig().GetBuildConfig();

            // On macOS the path is built under the user profile in .local/share. Every other
            // platform uses the local application data folder.
            if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX))
            {
                _appDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", config.AppName.Replace(" ", string.Empty) + "-Data", "Report");
            }
            else
            {
                _appDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), config.AppName.Replace(" ", string.Empty) + "-Data", "Report");
            }

            _previousWrittenFileNames = new Dictionary<string, string>();
        }

        /// <summary>
        /// Adds a new file on each call and never removes older ones, so several files of one kind
        /// can build up until PublishReport consumes them.
        /// </summary>
        public void WriteToReport<T>(T report, string reportName, string prefix)
        {
            try
            {
                // Must run before WriteToReportFile, which reads the two fields this call fills.
                CreateUniqueReportFile(reportName, prefix, out _directoryPath, out _uniqueFileName);
                WriteToReportFile<T>(report);
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Error while serializing " + reportName + " report.");
            }
        }

        /// <summary>
        /// Keeps at most one pending file per report name for this instance by deleting the file it
        /// wrote last time before writing the new one.
        /// </summary>
        public void WriteToNewReport<T>(T report, string reportName, string prefix)
        {
            try
            {
                CreateUniqueReportFile(reportName, prefix, out _directoryPath, out _uniqueFileName);

                if (_previousWrittenFileNames != null)
                {
                    if (_previousWrittenFileNames.Count > 0)
                    {
                        if (_previousWrittenFileNames.ContainsKey(reportName))
                        {
                            // The old file lives in the same subfolder as the new one, because
                            // both come from the same reportName.
                            var lastFilePath = Path.Combine(_directoryPath, _previousWrittenFileNames[reportName]);
                            // File.Delete does not throw when the file is already gone, for
                            // example after PublishReport has consumed and deleted it.
                            File.Delete(lastFilePath);

                            _previousWrittenFileNames.Remove(reportName);
                        }
                    }

                    // Dictionary.Add throws on a duplicate key, and the Remove above prevents
                    // that. For example, a second "HeartBeatReport" write first deletes and
                    // removes the first file's entry, then records the new name.
                    _previousWrittenFileNames.Add(reportName, _uniqueFileName);
                }

                // The previous file is already deleted at this point, so if this write throws, no
                // file for this report name remains on disk.
                WriteToReportFile<T>(report);
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Error while serializing " + reportName + " report.");
            }
        }

        /// <summary>
        /// Returns quietly when no report has ever been written, because the root folder is only
        /// created by CreateUniqueReportFile.
        /// </summary>
        public void PublishReport()
        {
            var appDataDir = new DirectoryInfo(_appDataPath);

            if (!appDataDir.Exists)
            {
                return;
            }

            foreach (var dir in appDataDir.GetDirectories())
            {
                // The match is an exact, case-sensitive string comparison. Subfolders with any
                // other name are left untouched.
                switch (dir.Name)
                {
                    case "StartupReport":
                        PublishStartupReport(dir);
                        break;
                    case "CrashReport":
                        PublishCrashReport(dir);
                        break;
                    case "ShutdownReport":
                        PublishShutdownReport(dir);
                        break;
                    case "SessionTerminatedReport":
                        PublishSessionTerminatedReport(dir);
                        break;
                    case "HeartBeatReport":
                        PublishHeartBeatReport(dir);
                        break;
                    case "SystemInfoReport":
                        PublishSystemInfoReport(dir);
                        break;
                    case "UninstallReport":
                        PublishUninstallReport(dir);
                        break;
                }
            }
        }

        /// <summary>
        /// Each report file becomes one SystemInfo event that carries the hardware, memory,
        /// display, battery and chassis values stored in the file.
        /// </summary>
        private void PublishSystemInfoReport(DirectoryInfo dir)
        {
            // The "*" pattern picks up every file in the folder, not only the .txt files this
            // class writes.
            var files = dir.GetFiles("*");
            if (files.Length == 0)
            {
                return;
            }

            foreach (var file in files)
            {
                try
                {
                    // The file is deleted only after its event is made. If reading, parsing or
                    // making the event throws, the file stays and is tried again on a later run.
                    var systemInfoReportObj = JsonConvert.DeserializeObject<SystemInfoReport>(File.ReadAllText(file.FullName));

                    // Text that deserializes to null, such as the JSON literal null, has no data
                    // to publish. The file is removed so it is not read again.
                    if (systemInfoReportObj == null)
                    {
                        file.Delete();
                        continue;
                    }

                    this.CreateSingleEventInfo(MetricsEvent.SystemInfo, systemInfoReportObj.SysInfoDateTime, systemInfoReportObj.SessionId, systemInfoReportObj.AppVersion,
                     (MetricsEventProperties.MAKE, systemInfoReportObj.Make),
                     (MetricsEventProperties.MODEL, systemInfoReportObj.Model),
                     (MetricsEventProperties.BIOS_VERSION, systemInfoReportObj.BiosVersion),
                     (MetricsEventProperties.PROCESSOR, systemInfoReportObj.Processor),
                     (MetricsEventProperties.TOTAL_VISIBLE_MEMORY, systemInfoReportObj.TotalVisibleMemory),
                     (MetricsEventProperties.AVAILABLE_PHYSICAL_MEMORY, systemInfoReportObj.AvailablePhysicalMemory),
                     (MetricsEventProperties.TOTAL_VIRTUAL_MEMORY, systemInfoReportObj.TotalVirtualMemory),
                     (MetricsEventProperties.AVAILABLE_VIRTUAL_MEMORY, systemInfoReportObj.AvailableVirtualMemory),
                     (MetricsEventProperties.DISPLAY_NAME, systemInfoReportObj.DisplayName),
                     (MetricsEventProperties.DISPLAY_DRIVER_VERSION, systemInfoReportObj.DisplayDriverVersion),
                     (MetricsEventProperties.DISPLAY_RESOLUTION, systemInfoReportObj.DisplayResolution),
                     (MetricsEventProperties.IS_BATTERY_AVAILABLE, systemInfoReportObj.IsBatteryAvailable),
                     (MetricsEventProperties.BATTERY_NAME, systemInfoReportObj.BatteryName),
                     (MetricsEventProperties.BATTERY_DESCRIPTION, systemInfoReportObj.BatteryDescription),
                     (MetricsEventProperties.CHASSIS_TYPE, systemInfoReportObj.ChassisType),
                     (MetricsEventProperties.REASON, systemInfoReportObj.Reason)
                    );
                    file.Delete();
                }
                catch (Exception ex)
                {
                    this.Log().Error(ex, "Error while Deserializing/reading from heartBeatCrashReport");
                }
            }
        }

        /// <summary>
        /// Each heartbeat file becomes one HeartBeat event with its stored time, session, version
        /// and reason.
        /// </summary>
        private void PublishHeartBeatReport(DirectoryInfo dir)
        {
            var files = dir.GetFiles("*");
            if (files.Length == 0)
            {
                return;
            }

            foreach (var file in files)
            {
                try
                {
                    var heartBeatCrashReportObj = JsonConvert.DeserializeObject<HeartBeatReport>(File.ReadAllText(file.FullName));

                    if (heartBeatCrashReportObj == null)
                    {
                        file.Delete();
                        continue;
                    }

                    // The event time comes from the file rather than the current clock, so a
                    // heartbeat published on a later start keeps the moment it was recorded.
                    this.CreateSingleEventInfo(Welletec.Cloud.Abstractions.MetricsEvent.HeartBeat, heartBeatCrashReportObj.HeartBeatTime, heartBeatCrashReportObj.SessionId, heartBeatCrashReportObj.AppVersion, (MetricsEventProperties.REASON, heartBeatCrashReportObj.Reason));
                    file.Delete();
                }
                catch (Exception ex)
                {
                    this.Log().Error(ex, "Error while Deserializing/reading from heartBeatCrashReport");
                }
            }
        }

        /// <summary>
        /// The event kind is not fixed here: it is read from each file, so one folder can hold more
        /// than one kind of shutdown.
        /// </summary>
        private void PublishShutdownReport(DirectoryInfo dir)
        {
            var files = dir.GetFiles("*");
            if (files.Length == 0)
            {
                return;
            }

            foreach (var file in files)
            {
                try
                {
                    var appShutdownReportObj = JsonConvert.DeserializeObject<AppShutdownReport>(File.ReadAllText(file.FullName));

                    if (appShutdownReportObj == null)
                    {
                        file.Delete();
                        continue;
                    }

                    // Turns the stored shutdown-type string into a MetricsEvent. If this lookup
                    // throws, the catch logs the error and the file stays in place.
                    var appShutdownType = Enumeration.GetValue<Welletec.Cloud.Abstractions.MetricsEvent>(appShutdownReportObj.AppShutdownType);
                    // Shutdown events carry no extra properties, so an empty array is passed.
                    this.CreateSingleEventInfo(appShutdownType, appShutdownReportObj.AppShutdownTime, appShutdownReportObj.SessionId, appShutdownReportObj.AppVerison, Array.Empty<(string, object)>());
                    file.Delete();
                }
                catch (Exception ex)
                {
                    this.Log().Error(ex, "Error while Deserializing/reading from appShutDownReport");
                }
            }
        }

        /// <summary>
        /// Turns each crash file into an unhandled CloudError event that carries the stored
        /// exception message, type and stack trace.
        /// </summary>
        private void PublishCrashReport(DirectoryInfo dir)
        {
            // Unlike the other publishers, only .txt files are read here, so files with any other
            // extension in this folder are ignored.
            var files = dir.GetFiles("*.txt");
            if (files.Length == 0)
            {
                return;
            }

            foreach (var file in files)
            {
                try
                {
                    var crashReportObj = JsonConvert.DeserializeObject<CrashReport>(File.ReadAllText(file.FullName));

                    if (crashReportObj == null)
                    {
                        file.Delete();
                        continue;
                    }

                    // On Windows the event also carries the render mode and rendering tier. Other
                    // platforms send the same event without these two values.
                    if (PlatformHelper.IsRunningOnWindows())
                    {
                        this.CreateSingleErrorEventInfo(
                                                    MetricsEvent.CloudError,
                                                    crashReportObj.CrashDateTime,
                                                    crashReportObj.SessionId,
                                                    crashReportObj.AppVersion,
                                                    (MetricsEventProperties.RESULT_MSG, "Error while CloudError"),
                                                    (MetricsEventProperties.ERROR_MSG, crashReportObj.ExceptionMessage),
                                                    (MetricsEventProperties.CULPRIT, crashReportObj.ExceptionType),
                                                    (MetricsEventProperties.STACK_TRACE, crashReportObj.ExceptionStackTrace),
                                                    (MetricsEventProperties.HANDLED, false),
                                                    (MetricsEventProperties.RENDER_MODE, crashReportObj.RenderMode),
                                                    (MetricsEventProperties.RENDERING_TIER, crashReportObj.RenderingTier)
                                                    );
                    }
                    else
                    {
                        this.CreateSingleErrorEventInfo(
                                                    MetricsEvent.CloudError,
                                                    crashReportObj.CrashDateTime,
                                                    crashReportObj.SessionId,
                                                    crashReportObj.AppVersion,
                                                    (MetricsEventProperties.RESULT_MSG, "Error while CloudError"),
                                                    (MetricsEventProperties.ERROR_MSG, crashReportObj.ExceptionMessage),
                                                    (MetricsEventProperties.CULPRIT, crashReportObj.ExceptionType),
                                                    (MetricsEventProperties.STACK_TRACE, crashReportObj.ExceptionStackTrace),
                                                    (MetricsEventProperties.HANDLED, false)
                                                    );
                    }
                    file.Delete();
                }
                catch (Exception ex)
                {
                    this.Log().Error(ex, "Error while Deserializing/reading from CrashReport");
                }
            }
        }

        /// <summary>
        /// Each startup file becomes one AppStartup event that records the startup mode and whether
        /// startup ran in parallel.
        /// </summary>
        private void PublishStartupReport(DirectoryInfo dir)
        {
            var files = dir.GetFiles("*");
            if (files.Length == 0)
            {
                return;
            }

            foreach (var file in files)
            {
                try
                {
                    var appStartupReportObj = JsonConvert.DeserializeObject<AppStartupReport>(File.ReadAllText(file.FullName));

                    if (appStartupReportObj == null)
                    {
                        file.Delete();
                        continue;
                    }

                    this.CreateSingleEventInfo(Welletec.Cloud.Abstractions.MetricsEvent.AppStartup, appStartupReportObj.StartupDateTime, appStartupReportObj.SessionId, appStartupReportObj.AppVersion, (MetricsEventProperties.STARTUP_MODE, appStartupReportObj.StartupMode), (MetricsEventProperties.PARALLEL_STARTUP, appStartupReportObj.IsParallel));
                    file.Delete();
                }
                catch (Exception ex)
                {
                    this.Log().Error(ex, "Error while Deserializing/reading from appStartupReport");
                }
            }
        }

        /// <summary>
        /// This uses a different CreateSingleEventInfo overload that takes the session start and
        /// end times and no app version.
        /// </summary>
        private void PublishSessionTerminatedReport(DirectoryInfo dir)
        {
            var files = dir.GetFiles("*");
            if (files.Length == 0)
            {
                return;
            }

            foreach (var file in files)
            {
                try
                {
                    var sessionTerminatedReportObj = JsonConvert.DeserializeObject<SessionTerminatedReport>(File.ReadAllText(file.FullName));

                    if (sessionTerminatedReportObj == null)
                    {
                        file.Delete();
                        continue;
                    }

                    this.CreateSingleEventInfo(Welletec.Cloud.Abstractions.MetricsEvent.SessionTerminated, sessionTerminatedReportObj.SessionStartTime, sessionTerminatedReportObj.SessionEndTime, sessionTerminatedReportObj.SessionId,
                        (MetricsEventProperties.REASON, sessionTerminatedReportObj.SessionEndReason));
                    file.Delete();
                }
                catch (Exception ex)
                {
                    this.Log().Error(ex, "Error while Deserializing/reading from SessionTerminatedReport");
                }
            }
        }

        /// <summary>
        /// The result and a fixed reason are the only data taken from the file. No time, session or
        /// version from the file is passed on.
        /// </summary>
        private void PublishUninstallReport(DirectoryInfo dir)
        {
            var files = dir.GetFiles("*");
            if (files.Length == 0)
            {
                return;
            }

            foreach (var file in files)
            {
                try
                {
                    var uninstallReportObj = JsonConvert.DeserializeObject<UninstallReport>(File.ReadAllText(file.FullName));

                    if (uninstallReportObj == null)
                    {
                        file.Delete();
                        continue;
                    }

                    // This is an exact, case-sensitive comparison, so "success" or a null Result
                    // is published as a failure.
                    if (uninstallReportObj.Result == "Success")
                    {
                        this.CreateSingleEventInfo(MetricsEvent.Uninstall, MetricsEventOperationResult.Success, (MetricsEventProperties.REASON, "user clicked uninstall"));
                    }
                    else
                    {
                        this.CreateSingleEventInfo(MetricsEvent.Uninstall, MetricsEventOperationResult.Failure);
                    }
                    file.Delete();
                }
                catch (Exception ex)
                {
                    this.Log().Error(ex, "Error while Deserializing/reading from uninstallReport");
                }
            }
        }

        /// <summary>
        /// Directory.Exists guards the creation step, and directoryPath is returned either way. The
        /// file itself is not created here; WriteToReportFile creates it.
        /// </summary>
        private void CreateUniqueReportFile(string reportName, string prefix, out string directoryPath, out string uniqueFileName)
        {
            if (!Directory.Exists(Path.Combine(_appDataPath, reportName)))
            {
                Directory.CreateDirectory(Path.Combine(_appDataPath, reportName));
            }

            directoryPath = Path.Combine(_appDataPath, reportName);
            // The "N" format writes the Guid as 32 hex digits with no hyphens. For example, a
            // prefix of "app" gives "app_report_" followed by 32 hex digits and ".txt", which
            // matches the *.txt filter used for crash reports.
            uniqueFileName = prefix + "_report_" + Guid.NewGuid().ToString("N") + ".txt";
        }

        private void WriteToReportFile<T>(T report)
        {
            // File.CreateText creates the file or overwrites an existing one. Disposing the writer
            // flushes the JSON to disk.
            using (StreamWriter file = File.CreateText(Path.Combine(_directoryPath, _uniqueFileName)))
            {
                JsonSerializer serializer = new JsonSerializer();
                // Uses the default serializer settings, which match the default JsonConvert
                // settings the publishers use to read the files back.
                serializer.Serialize(file, report);
            }
        }
    }
}
