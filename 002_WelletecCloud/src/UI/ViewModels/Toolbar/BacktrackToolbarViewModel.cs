/*
 * Builds the toolbar's backtrack message from the file-modified count held in the shared app data
 * context.
 */
using ReactiveUI;
using Welletec.Cloud.UI.Models;
using System.Reactive.Disposables;

namespace Welletec.Cloud.UI.ViewModels.Toolbar;

public class BacktrackToolbarViewModel : BaseViewModel
{
    private readonly AppDataContext _appDataContext;

    public BacktrackToolbarViewModel(AppDataContext appDataContext)
    {
        _appDataContext = appDataContext;
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);
    }

    /// <summary>
    /// The message is rebuilt from the context on every read, and no change notification is raised
    /// for it, so a binding only sees a new count when it reads the property again.
    /// </summary>
    public string DisplayMessage => CreateMessage();

    private string CreateMessage()
    {
        // Only a count of exactly 1 picks the singular resource. A count of 3 picks the plural
        // one, and the count is placed into its format slot.
        return string.Format(_appDataContext.BacktrackDetails.FilesModifiedCount == 1
                ? Welletec.Cloud.UI.Localization.Strings.BacktrackToolbarBarInPogressSingluarHeaderText2
                : Welletec.Cloud.UI.Localization.Strings.BacktrackToolbarBarInPogressHeaderText2,
            _appDataContext.BacktrackDetails.FilesModifiedCount);
    }
}
