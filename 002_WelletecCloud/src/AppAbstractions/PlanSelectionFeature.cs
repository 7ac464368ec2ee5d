using Welletec.Cloud.Net;
using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Whether the user may pick a storage plan in the program ("PlanSelectionFeature"), and the
    /// plans client used for it. The override's switch wins when the override was read; otherwise
    /// the account's beta features decide.
    /// </summary>
    public class PlanSelectionFeature : FeatureValue
    {
        public PlanSelectionFeature(IFeatureValueProvider featureValueProvider, PlansApi plansApi, ClientStatus clientStatus)
            : base(featureValueProvider)
        {
            PlansApi = plansApi;
            ApplyBetaFeatures(clientStatus.BetaFeatures);
        }

        public IPlansApi PlansApi { get; }

        public bool ApplyBetaFeatures(BetaFeatures betaFeatures)
        {
            if (!FeatureValueProvider.IsAvailable)
                IsEnabled = betaFeatures.HasFlag(BetaFeatures.PlanSelection);
            return IsEnabled;
        }
    }
}
