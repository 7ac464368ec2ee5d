using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.SharedModel.Services
{
    /// <summary>
    /// Whether Backtrack (restoring the cloud to an earlier date) is offered; switched by
    /// "BacktrackFeature" when the override was read, otherwise by the account's beta features, and
    /// re-evaluated when they are loaded.
    /// </summary>
    public class BacktrackFeature : FeatureValue
    {
        private bool _showBacktrackFeature;

        public BacktrackFeature(IFeatureValueProvider featureValueProvider, ClientStatus clientStatus)
            : base(featureValueProvider)
        {
            ApplyBetaFeatures(clientStatus.BetaFeatures);
        }

        public bool ShowBacktrackFeature
        {
            get => _showBacktrackFeature;
            private set => this.RaiseAndSetIfChanged(ref _showBacktrackFeature, value);
        }

        public bool ApplyBetaFeatures(BetaFeatures betaFeatures)
        {
            ShowBacktrackFeature = FeatureValueProvider.IsAvailable
                ? IsEnabled
                : betaFeatures.HasFlag(BetaFeatures.Backtrack);
            return ShowBacktrackFeature;
        }
    }
}
