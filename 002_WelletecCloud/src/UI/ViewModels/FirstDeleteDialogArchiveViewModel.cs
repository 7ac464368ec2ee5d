/*
 * Adds nothing to FirstDeleteDialogBaseViewModel; both commands and the setting update come from
 * the base.
 */
using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.UI.ViewModels
{
    public class FirstDeleteDialogArchiveViewModel : FirstDeleteDialogBaseViewModel
    {
        public FirstDeleteDialogArchiveViewModel(SyncDataContext syncDataContext, IWindowViewManager windowViewManager) : base(syncDataContext, windowViewManager)
        {
        }
    }
}
