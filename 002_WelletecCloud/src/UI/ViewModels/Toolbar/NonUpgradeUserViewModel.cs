/*
 * Empty view model with no state or behavior, shown in the recent tab when the user cannot change
 * plan.
 */
namespace Welletec.Cloud.UI.ViewModels.Toolbar
{
	public class NonUpgradeUserViewModel : BaseViewModel
	{
		public NonUpgradeUserViewModel()
		{
			
		}
	}
}
