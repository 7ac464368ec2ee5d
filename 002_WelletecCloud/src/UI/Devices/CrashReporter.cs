/*
 * Handles a fatal exception by logging it and then, once per process, writing a set of
 * crash-tagged reports through the injected report handler and zipping logs into a dump in the
 * crash-dump folder. A static lock and flag let only the first caller across all instances go past
 * the log line; later callers log their exception and return. The dump path is a new GUID file
 * name in that folder. The zip is written beside it with a .zip suffix, while the path without the
 * suffix is the one returned and built into command-line arguments.
 */
using Welletec.CrossSolution;
using System;
using System.IO;
using System.Collections.Generic;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Metrics;
using Welletec.Cloud.Net;
using Welletec.Cloud.Tools;
using Splat;

namespace Welletec.Cloud.UI.Devices;

/// <summary>
/// CrashReporter is responsible for handling unexpected/fatal crashes in the client application.
/// It creates a report including system information, application metrics, and a crash report
/// to help diagnose issues. Only one dump is created and reported per session regardless of how
/// many fatal exceptions are received.
/// </summary>
public class CrashReporter : IEnableLogger
{
    private readonly IReportHandler _reportHandler;
    /// <summary>
    /// Static, so the once-per-process rule holds even when several CrashReporter instances exist.
    /// </summary>
    private static readonly object Locker = new object();
    private static bool _isDumped = false;

    /// <summary>True once this process has written its crash reports.</summary>
    public static bool IsDumped => _isDumped;

    public CrashReporter(IReportHandler reportHandler)
    {
        _reportHandler = reportHandler;
    }

    public void CreateCrashDumpAndLaunchCrashReport(Exception ex, string crashType)
    {
        // Logged before the lock so every fatal exception is recorded, including those that arrive
        // after the dump was taken.
        this.Log().Fatal(ex, crashType);
        
        // Checking and setting the flag inside the lock stops two threads that crash at once from
        // both passing; the report writing runs outside the lock.
        lock (Locker)
        {
            if (_isDumped)
            {
                return;
            }

            _isDumped = true;
        }

        // Reports are written before the dump archive is built.
        StoreCrashReport(ex, crashType);
        string dumpFilePath = CreateDump();
        
        GetCrashReporterArguments(dumpFilePath);
        this.Log().Info("CrashReporter started");
    }

    private void StoreCrashReport(Exception ex, string crashType)
    {
        // The platform service is resolved from Splat's locator at crash time, so it has to be
        // registered by then.
        IPlatform platform = Splat.Locator.Current.GetService<IPlatform>();
        SystemInfoReport sysReport = platform.GetSystemInfo();
        
        sysReport.SysInfoDateTime = DateTime.UtcNow;
        sysReport.SessionId = ClientInfo.Instance.AppSessionId;
        sysReport.AppVersion = ClientInfo.Instance.Version.ToString();
        sysReport.Reason = "crash";

        _reportHandler.WriteToNewReport(sysReport, "SystemInfoReport", "crash");
        // Only the crash report goes through WriteToReport; the system info report before it and
        // the three reports after it use WriteToNewReport.
        _reportHandler.WriteToReport(new CrashReport(ex, crashType, ClientInfo.Instance.AppSessionId, platform.GetRenderMode(), 
            platform.GetRenderingTier(), ClientInfo.Instance.Version.ToString()), "CrashReport", "crash");

        _reportHandler.WriteToNewReport(new HeartBeatReport(ClientInfo.Instance.AppSessionId, DateTime.UtcNow, "Crash", ClientInfo.Instance.Version.ToString()),
            "HeartBeatReport", "crash");

        _reportHandler.WriteToNewReport(new SessionTerminatedReport(ClientInfo.Instance.AppSessionId, ClientInfo.Instance.SessionStartupTime, DateTime.UtcNow, 
            "Application crashed", ClientInfo.Instance.Version.ToString()), 
            "SessionTerminatedReport", "crash");

        _reportHandler.WriteToNewReport(new AppShutdownReport("AppShutdownCrash", DateTime.UtcNow, ClientInfo.Instance.AppSessionId, ClientInfo.Instance.Version.ToString()), 
            "ShutdownReport", "crash");
    }

    // I. Create a dump
    private string CreateDump()
    {
        // The folder is created if it is missing so the dumper has somewhere to write the zip.
        if (!Directory.Exists(CrossSolutionSettings.JaltaDexCrashDumpPath))
        {
            Directory.CreateDirectory(CrossSolutionSettings.JaltaDexCrashDumpPath);
        }

        this.Log().Info("Dump creating start.");
        string dumpFilePath = GenerateUniqueDumpFilePath();
        // Example: a path of <folder>/<guid> writes <folder>/<guid>.zip, but the caller gets back
        // the path without ".zip".
        new JaltaDexDataDumper().DumpLogs(dumpFilePath + ".zip");
        this.Log().Info("Dump zip created");
        return dumpFilePath;
    }

    private string[] GetCrashReporterArguments(string dumpFilePath)
    {
        // The path is wrapped in double quotes so a folder name with spaces stays a single
        // argument, e.g. --crashDumpFile "<folder>/<guid>", followed by --staging when the staging
        // setting is on.
        var argsList = new List<string> {
            "--crashDumpFile",
            "\"" + dumpFilePath + "\""// Path to the dump file.
        };

        if (CrossSolutionSettings.IsStaging)
        {
            argsList.Add("--staging");
        }

        return argsList.ToArray();
    }

    private string GenerateUniqueDumpFilePath()
    {
        // A fresh GUID gives each dump its own file name.
        string reportId = Guid.NewGuid().ToString();
        return Path.Combine(CrossSolutionSettings.JaltaDexCrashDumpPath, reportId);
    }
}
