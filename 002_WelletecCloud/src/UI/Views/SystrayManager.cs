/*
 * Keeps two tray popups mutually exclusive: the toolbar, reached through a ToolbarManager resolved
 * from the Splat locator, and the context menu window, opened through Caliburn's IWindowManager.
 * Opening either one closes the other first. Both toggles do nothing while a loaded QuitView or
 * SignoutView exists. GetContextMenuWindow finds the one loaded context menu window. If several
 * are loaded, it closes them and reports none.
 */
using System;
using System.Linq;
using System.Windows;

using Welletec.Cloud.SharedModel;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using Welletec.Cloud.UI.Views.Toolbar;

using Splat;

using Caliburn.Micro;


namespace Welletec.Cloud.UI.Views;

public static class SystrayManager
{
    public static void ShowOrCloseToolbar()
    {
        // While a quit or sign-out window is loaded, tray clicks are ignored so nothing opens over
        // it.
        if (CheckIfQuitOrSignOutWindowIsOpened())
        {
            return;
        }

        // The menu is closed first so only one popup shows. The null-conditional call does nothing
        // if no ToolbarManager is registered.
        SystrayManager.CloseContextMenu();
        Locator.Current.GetService<ToolbarManager>()?.ShowOrCloseToolbar();
    }

    public static void CloseToolbar()
    {
        Locator.Current.GetService<ToolbarManager>()?.CloseToolbar();
    }

    private static bool CheckIfQuitOrSignOutWindowIsOpened()
    {
        var quitWindows = Application.Current.Windows.OfType<QuitView>().ToList();
        var signoutWindows = Application.Current.Windows.OfType<SignoutView>().ToList();
        if (quitWindows.Any(x => x.IsLoaded == true) || signoutWindows.Any(x => x.IsLoaded == true))
        {
            return true;
        }

        return false;
    }
        
    public static void ShowToolbar()
    {
        Locator.Current.GetService<ToolbarManager>()?.ShowToolbar();
    }
        
    public static void ShowToolbarWithPwa()
    {
        var manager = Locator.Current.GetService<ToolbarManager>();
        // The PWA is asked to display with the "second-instance" argument before the toolbar is
        // shown.
        manager?.DisplayPWA("second-instance");
        manager?.ShowToolbar();
    }
        
    public static void ShowOrCloseContextMenu()
    {
        if (CheckIfQuitOrSignOutWindowIsOpened())
        {
            return;
        }
        SystrayManager.CloseToolbar();
        var sysTrayContextMenuWindow = GetContextMenuWindow();
        // Null means no loaded menu, or that duplicates were just closed; either way a fresh menu
        // is shown.
        if (sysTrayContextMenuWindow == null)
        {
            Locator.Current.GetService<IWindowManager>().ShowWindowAsync(Locator.Current.GetService<SysTrayContextMenuViewModel>(), null, null);
        }
        else
        {
            sysTrayContextMenuWindow.Close();
        }
    }
        
    private static Window? GetContextMenuWindow()
    {   
        var windows = Application.Current.Windows.OfType<SysTrayContextMenuView>().Select(w => (Window)w).ToList();
        Window? sysTrayContextMenuWindow;
        try
        {
            // SingleOrDefault gives null for zero loaded windows and throws
            // InvalidOperationException for two or more.
            sysTrayContextMenuWindow = windows.SingleOrDefault(x => x.IsLoaded);
        }
        catch(InvalidOperationException ex) // the system seems to have multiple instances of SysTrayContextMenu, closing instances other than the active one
        {
            // Each loaded instance is closed; a failure on one is logged and the loop continues.
            foreach (var window in windows.Where(x => x.IsLoaded)) {
                try {
                    window.Close();
                } catch(Exception ) {

                    Locator.Current.GetService<IFullLogger>().Info(ex, "Unable to close the instances of SysTrayContextMenu window");
                }
            }
            return null;


        }
        return sysTrayContextMenuWindow;

    }

    public static void CloseContextMenu()
    {
        var sysTrayContextMenuWindow = GetContextMenuWindow();
        // Nothing happens when no single loaded menu window is found.
        sysTrayContextMenuWindow?.Close();
    }
}
