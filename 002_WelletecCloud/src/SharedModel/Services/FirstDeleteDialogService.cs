/*
 * Shows a dialog when a local file is deleted, if the user setting for it is on. OnFileDelete
 * checks that setting and switches to the UI thread, where ShowFileDeleteDialog chooses the
 * archive or the trash dialog from the archive-on-delete setting.
 */
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.UserInteraction;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.ViewModels;
using Splat;

namespace Welletec.Cloud.SharedModel.Services;

public class FirstDeleteDialogService : IFirstDeleteDialogService, IEnableLogger
{
    private readonly IWindowViewManager _windowViewManager;
    private readonly SyncDataContext _syncDataContext;
    private readonly IPlatform _platform;

    public FirstDeleteDialogService(IWindowViewManager windowViewManager, SyncDataContext syncDataContext, IPlatform platform)
    {
        _windowViewManager = windowViewManager;
        _syncDataContext = syncDataContext;
        _platform = platform;
    }

    /// <summary>
    /// Nothing happens when the setting is off; otherwise the dialog is opened through the
    /// platform's UI-thread dispatch, so callers need not be on the UI thread.
    /// </summary>
    public void OnFileDelete(string fileName)
    {
        if (_syncDataContext.AppDataContext.UserSettings.ShowFileDeleteDialog)
        {
            _platform.OnUIThread(() =>
            {
                ShowFileDeleteDialog(fileName);
            });
        }
    }

    public void ShowFileDeleteDialog(string fileName)
    {
        this.Log().Debug("File delete dialog triggered by " + fileName);
        var variant = _syncDataContext.AppDataContext.UserSettings.ArchiveFileOnLocalDelete;

        // True selects the archive dialog, false the trash dialog.
        if (variant)
        {
            _windowViewManager.DisplayRootViewFor<FirstDeleteDialogArchiveViewModel>();
        }
        else
        {
            _windowViewManager.DisplayRootViewFor<FirstDeleteDialogTrashViewModel>();
        }
    }

}
