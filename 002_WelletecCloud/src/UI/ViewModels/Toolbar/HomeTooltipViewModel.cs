/*
 * Home tooltip that keeps the base tooltip behaviour as it is: Next advances the sequence and Skip
 * ends it.
 */
using System.Linq.Expressions;
using System.Reactive.Disposables;
using ReactiveUI;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using Splat;

namespace Welletec.Cloud.UI.ViewModels.Toolbar
{
    public class HomeTooltipViewModel : BaseTooltipViewModel
    {
        public HomeTooltipViewModel(TooltipManager tooltipManager) : base(tooltipManager)
        {
        }
    }

}
