/*
 * A Caliburn.Micro bootstrapper that starts the WPF client. The constructor initializes the
 * bootstrapper and sets the AppContext switch that makes HttpClient use SocketsHttpHandler.
 * OnStartup registers the services, creates the tray icon, and starts MainApplication with a crash
 * reporter and the app state manager. It passes ShutDown as the callback that disposes the tray
 * icon and ends the WPF application. Caliburn's instance lookups go to the Splat locator, so both
 * resolve from the same registrations.
 */
using System.Windows;
using Caliburn.Micro;
using Splat;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Net;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.Devices;
using Welletec.Cloud.UI.Views;

namespace Welletec.Cloud.UI.Startup;

public class AppBootstrapper : BootstrapperBase, IEnableLogger
{
    private SystrayIconView? _systrayIcon;
    private const string SocketsHttpHandlerAppCtxSettingName = "System.Net.Http.UseSocketsHttpHandler";

    public AppBootstrapper() : base(true)
    {
        base.Initialize();
        AppContext.SetSwitch(SocketsHttpHandlerAppCtxSettingName, true);
    }

    protected override void OnStartup(object sender, StartupEventArgs e)
    {
        // In the modes App.Init read from the command line (--apm, --clr) startup returns before
        // any registration, so no services, tray icon or application are created.
        if (ClientInfo.Instance.IsAPMPublishOnlyMode || ClientInfo.Instance.IsCleanupOnlyMode)
        {
            return;
        }
        // Must run before any Locator lookup below, because those services come from this
        // registration.
        Container.RegisterAll(withShell: true);
        
        // Must come before app.Start, because ShutDown disposes the icon that this call sets.
        this.InitializeSystrayView();

        var reportHandler = Locator.Current.GetService<IReportHandler>()!;
        var crashReporter = new CrashReporter(reportHandler);
        var appSM = Locator.Current.GetService<AppStateManager>()!;
        var app = new MainApplication(crashReporter, appSM);
        app.Start(ShutDown);

        // IsAutoStart only chooses the launch source that is logged here.
        var autoStartUpType = ClientInfo.Instance.IsAutoStart ? "OS start" : "Manual Click";
        this.Log().Info("This instance of Dalradex Cloud launched from " + autoStartUpType);
    }

    private void ShutDown()
    {
        // The icon exists only when startup got past the early return above.
        _systrayIcon!.Dispose();
        Application.Current.Shutdown();
    }

    protected override void OnExit(object sender, EventArgs e)
    {
        GC.Collect();
        base.OnExit(sender, e);
    }
    
    private void InitializeSystrayView()
    {
        _systrayIcon = Locator.Current.GetService<SystrayIconView>()!;
        _systrayIcon.Initialize();
    }

    /// <summary>
    /// Caliburn's multiple-instance resolution goes straight to Splat's registrations.
    /// </summary>
    protected override IEnumerable<object> GetAllInstances(Type serviceType)
    {
        return Locator.Current.GetServices(serviceType);
    }

    protected override object GetInstance(Type serviceType, string key)
    {
        // The key is passed through, so keyed Splat registrations are resolved as well.
        return Locator.Current.GetService(serviceType, key);
    }
}
