using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.SharedModel.Services
{
    /// <summary>
    /// The tray toolbar feature switch ("ToolbarFeature"), and the file-level progress service the
    /// toolbar's recent-files list reads.
    /// </summary>
    public class ToolbarFeature : FeatureValue
    {
        private readonly RecentFileListService _recentFileListService;

        public ToolbarFeature(IFeatureValueProvider featureValueProvider, RecentFileListService recentFileListService)
            : base(featureValueProvider)
        {
            _recentFileListService = recentFileListService;
        }

        public IFileLevelProgressService ProgressService => _recentFileListService;
    }
}
