using System.Globalization;
using System.Resources;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Upload limit texts of the system tray menu and remaining file counts of the toolbar, read from CloudStrings.resx.
    /// </summary>
    public static class CloudStrings
    {
        private static ResourceManager _resourceManager;

        /// <summary>
        /// The resource manager reading the embedded Welletec.Cloud.Abstractions.CloudStrings.resources.
        /// </summary>
        public static ResourceManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                {
                    _resourceManager = new ResourceManager("Welletec.Cloud.Abstractions.CloudStrings", typeof(CloudStrings).Assembly);
                }

                return _resourceManager;
            }
        }

        /// <summary>
        /// Culture used for the look-ups; null means the current UI culture.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        public static string SystrayCompactMenuMonthlyUploadBreachedHeader => ResourceManager.GetString("SystrayCompactMenuMonthlyUploadBreachedHeader", Culture);

        public static string SystrayCompactMenuUploadLimitDailyWarningText => ResourceManager.GetString("SystrayCompactMenuUploadLimitDailyWarningText", Culture);

        public static string SystrayCompactMenuUploadLimitMonthlyWarningText => ResourceManager.GetString("SystrayCompactMenuUploadLimitMonthlyWarningText", Culture);

        public static string SystrayCompactMenuUploadLimitWarningHeaderText => ResourceManager.GetString("SystrayCompactMenuUploadLimitWarningHeaderText", Culture);

        public static string ToolbarFileRemaining => ResourceManager.GetString("ToolbarFileRemaining", Culture);

        public static string ToolbarFilesRemaining => ResourceManager.GetString("ToolbarFilesRemaining", Culture);
    }
}
