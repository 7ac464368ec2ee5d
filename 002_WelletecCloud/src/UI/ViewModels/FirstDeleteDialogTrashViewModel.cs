/*
 * Adds nothing to FirstDeleteDialogBaseViewModel; both commands and the setting update come from
 * the base.
 */
using Welletec.Cloud.UI.Models;
using Splat;

namespace Welletec.Cloud.UI.ViewModels
{
    public class FirstDeleteDialogTrashViewModel : FirstDeleteDialogBaseViewModel
    {
        public FirstDeleteDialogTrashViewModel(SyncDataContext syncDataContext, IWindowViewManager windowViewManager) : base(syncDataContext, windowViewManager)
        {
        }
    }
}
