/*
 * Recent/storage toolbar view whose tab content is chosen through overrides of the base class.
 * Activation runs the base activation and then UpdateView. The recent tab shows the plan-upgrade
 * view or the no-upgrade view depending on the plan provider. The storage tab always shows the
 * non-VDrive storage view.
 */
using Splat;
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.UI.Models;
using System.Reactive.Disposables;

namespace Welletec.Cloud.UI.ViewModels.Toolbar
{
	public class NonVDriveRecentViewModel : BaseRecentViewModel
	{
		public NonVDriveRecentViewModel(IWindowViewManager vmWindowManager,
			IStoragePlanProvider plansProvider, ClientStatus clientStatus)
			: base(vmWindowManager, plansProvider, clientStatus)
		{
		}

		protected override void OnActivated(CompositeDisposable disposables)
		{
			this.Log().Debug("OnActivated NonVDriveRecentViewModel");
			base.OnActivated(disposables);
			UpdateView();
		}

		protected override void OnDeactivated()
		{
			base.OnDeactivated();
			this.Log().Debug("Deactivated NonVDriveRecentViewModel");
		}

		protected override void DisplayRecentTab()
		{
			// Users who may change plan get the view that offers plans; everyone else gets the
			// empty no-upgrade view.
			if(_plansProvider.CanUserChangePlan)
				this.UpdateContent<NonVDriveUserViewModel>();
			else
				this.UpdateContent<NonUpgradeUserViewModel>();
		}

		protected override void DisplayStorageTab()
		{
			this.UpdateContent<NonVDriveStorageViewModel>();
		}
	}
}
