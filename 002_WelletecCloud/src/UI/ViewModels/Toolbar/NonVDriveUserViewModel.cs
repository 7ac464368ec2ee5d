/*
 * Plans view that runs the base See Plans action first and then records a recent-tab metric with
 * the see-plans action.
 */
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.UI.ViewModels.Toolbar
{
	public class NonVDriveUserViewModel : BaseUserPlansViewModel
	{
		public NonVDriveUserViewModel(IWindowViewManager vmWindowManager, CommandItemActions commandItemActions)
			: base(vmWindowManager, commandItemActions)
		{
		}

		protected override void OnSeePlans()
		{
			base.OnSeePlans();
			this.CreateSingleEventInfo(MetricsEvent.RecentTab, (MetricsEventProperties.ACTION, Constants.SEE_PLANS));
		}

	}
}
