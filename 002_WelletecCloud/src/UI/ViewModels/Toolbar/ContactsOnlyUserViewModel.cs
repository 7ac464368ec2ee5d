/*
 * See plans card that adds a RecentTab metrics event with the SEE_PLANS action to each click.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using Welletec.Cloud.UI.Models;
using Splat;

namespace Welletec.Cloud.UI.ViewModels.Toolbar
{

    public class ContactsOnlyUserViewModel : BaseUserPlansViewModel
    {
        public ContactsOnlyUserViewModel(IWindowViewManager vmWindowManager, CommandItemActions commandItemActions) : base(vmWindowManager, commandItemActions)
        {
        }

        protected override void OnSeePlans()
        {
            // base.OnSeePlans is async void, so the event below is recorded once the base reaches
            // its first await, not after the plans action completes.
            base.OnSeePlans();

            this.CreateSingleEventInfo(MetricsEvent.RecentTab,
                (MetricsEventProperties.ACTION, Constants.SEE_PLANS));
        }

    }

}
