/*
 * Starts the application's state manager in two stages and arranges for the supplied shutdown
 * callback to run on the UI thread when it finishes. Initialize runs first, and its continuation
 * either reports the failure and shuts down or starts Execute. The continuation of Execute reports
 * any fault to the crash reporter and then shuts down. Neither task is awaited, so Start returns
 * at once and every outcome is handled inside a continuation, with the platform service resolved
 * from the Splat locator only when shutdown is needed.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Devices;
using Welletec.Cloud.UI.Models;
using Splat;

namespace Welletec.Cloud.UI;

public class MainApplication : IEnableLogger
{
    private readonly CrashReporter _crashReporter;

    private readonly AppStateManager _stateManager;

    public MainApplication(CrashReporter crashReporter, AppStateManager stateManager)
    {
        this._crashReporter = crashReporter;
        this._stateManager = stateManager;
    }

    /// <summary>
    /// Returns immediately; shutDown is queued on the UI thread after Initialize fails or is
    /// canceled, or after Execute ends in any state, unless crash reporting itself throws.
    /// </summary>
    public void Start(Action shutDown)
    {
        this._stateManager
            .Initialize()
            .ContinueWith(
                t =>
                {
                    if (t.IsFaulted || t.IsCanceled)
                    {
                        // For a canceled task Exception is null, so a null exception is logged
                        // alongside the status text.
                        this.Log()
                            .Error(
                                t.Exception?.InnerException,
                                "State manager initialization did not complete: " + t.Status
                            );
                        // Only faults produce a crash report; cancellation goes straight to
                        // shutdown.
                        if (t.IsFaulted)
                        {
                            this._crashReporter.CreateCrashDumpAndLaunchCrashReport(
                                t.Exception?.InnerException,
                                "UnobservedTaskException"
                            );
                        }

                        Locator.Current.GetService<IPlatform>().BeginOnUIThread(shutDown);
                        return;
                    }

                    // Execute starts only once Initialize has completed successfully.
                    _ = this
                        ._stateManager.Execute()
                        .ContinueWith(
                            appStateTask =>
                            {
                                if (appStateTask.IsFaulted)
                                {
                                    var innerException = appStateTask.Exception?.InnerException;

                                    try
                                    {
                                        this._crashReporter.CreateCrashDumpAndLaunchCrashReport(
                                            innerException,
                                            "UnobservedTaskException"
                                        );
                                    }
                                    catch (Exception exception)
                                    {
                                        this.Log()
                                            .Error(
                                                exception,
                                                "Exception during launch of crash report, executing state: "
                                                    + appStateTask
                                            );

                                        // Rethrowing leaves this continuation before the shutdown
                                        // call below, so in that case shutDown is not queued.
                                        throw;
                                    }
                                }

                                // Reached after success, cancellation or a reported fault of
                                // Execute.
                                var uiEntryPoint = Locator.Current.GetService<IPlatform>();
                                uiEntryPoint.BeginOnUIThread(shutDown);
                                return;
                            }
                        )
                        .ConfigureAwait(false);
                    return;
                }
            )
            .ConfigureAwait(false);
    }
}
