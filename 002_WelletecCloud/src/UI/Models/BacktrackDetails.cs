using System;

namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// The backtrack the user is setting up: which repository, back to which date, and how many
    /// files that touches.
    /// </summary>
    public class BacktrackDetails
    {
        public string RepositoryName { get; set; }

        public string RepositoryDisplayName { get; set; }

        public string RepositoryDescription { get; set; }

        public string RepositoryPlatform { get; set; }

        public string RepositoryPlatformImage { get; set; }

        public DateTime? RepositoryFirstUpload { get; set; }

        public DateTime SelectedDate { get; set; }

        public long BackTrackDays { get; set; }

        public long FilesModifiedCount { get; set; }
    }
}
