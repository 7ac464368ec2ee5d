using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.SharedModel.Services
{
    /// <summary>
    /// Whether Backtrack (restoring the cloud to an earlier date) is offered; switched by
    /// "BacktrackFeature" and re-evaluated when the account's beta features are loaded.
    /// </summary>
    public class BacktrackFeature : FeatureValue
    {
        private bool _showBacktrackFeature;

        public BacktrackFeature(IFeatureValueProvider featureValueProvider)
            : base(featureValueProvider)
        {
            _showBacktrackFeature = IsEnabled;
        }

        public bool ShowBacktrackFeature
        {
            get => _showBacktrackFeature;
            private set => this.RaiseAndSetIfChanged(ref _showBacktrackFeature, value);
        }

        /// <summary>
        /// The beta features carry no Backtrack flag, so only the feature switch decides.
        /// </summary>
        public bool ApplyBetaFeatures(BetaFeatures betaFeatures)
        {
            ShowBacktrackFeature = IsEnabled;
            return ShowBacktrackFeature;
        }
    }
}
