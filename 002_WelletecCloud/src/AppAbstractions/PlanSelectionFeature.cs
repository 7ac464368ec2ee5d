using Welletec.Cloud.Net;
using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Whether the user may pick a storage plan in the program ("PlanSelectionFeature"), and the
    /// plans client used for it.
    /// </summary>
    public class PlanSelectionFeature : FeatureValue
    {
        public PlanSelectionFeature(IFeatureValueProvider featureValueProvider, PlansApi plansApi)
            : base(featureValueProvider)
        {
            PlansApi = plansApi;
        }

        public IPlansApi PlansApi { get; }
    }
}
