/*
 * Represents one row of a file list: a file's name, full and parent path, status, size and a
 * composed display text. Several constructors build it from plain values, transfer progress,
 * finalized records or failed uploads, and each builds the text its own way. Equality and hashing
 * use only FullPath and FileStatus, so two rows for the same path and status are equal even if
 * size, date or text differ. Update copies displayed values from another instance in place,
 * raising change notifications for the name, status and text.
 */
using ReactiveUI;
using Splat;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Core;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.SharedModel.ViewModels.Helpers;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.Net;
using System;

namespace Welletec.Cloud.UI.Models
{
    public class DisplayProgress : ReactiveObject, IEquatable<DisplayProgress>
    {
        private string _fileName;
        private string _displayText;
        private FileListStatus _fileStatus;
        private bool _refreshThumbnailImage;

        /// <summary>
        /// Resolves AppDataContext from the Splat locator on every call. Example: with projection
        /// off, a path under the devices folder is not clickable, while any path outside it is.
        /// </summary>
        private bool IsClickableImpl()
        {
            var appContext = Locator.Current.GetService<AppDataContext>();
            var isProjectedFileSystemEnabled = Welletec.Cloud.Net.ClientInfo.Instance.ProjectedFileSystemEnabled;
            var isUnderDevicesFolderPath = FullPath.StartsWith(appContext.UserSettings.DevicesFolderPath);
            return isProjectedFileSystemEnabled || !isUnderDevicesFolderPath;
        }
        /// <summary>
        /// Recomputed on each read and raises no change notification.
        /// </summary>
        public bool IsClickable => IsClickableImpl();

        public string FileName
        {
            get { return _fileName; }
            // Raises a notification on every assignment, even with an equal value, unlike
            // RefreshThumbnailImage.
            private set
            {
                _fileName = value;
                this.RaisePropertyChanged(nameof(FileName));
            }
        }
        public string DisplayText
        {
            get { return _displayText; }
            set
            {
                _displayText = value;
                this.RaisePropertyChanged(nameof(DisplayText));
            }
        }
        public FileListStatus FileStatus
        {
            get { return _fileStatus; }
            set
            {
                _fileStatus = value;
                this.RaisePropertyChanged(nameof(FileStatus));
            }
        }
        public bool RefreshThumbnailImage
        {
            get { return _refreshThumbnailImage; }
            set { this.RaiseAndSetIfChanged(ref _refreshThumbnailImage, value); }
        }
        public string FullPath { get; private set; }
        public string ParentPath { get; private set; }
        public DateTime DisplayDate { get; set; }
        public string FileSize { get; set; }
        public long FileSizeInByte { get; set; }
        /// <summary>
        /// Leaves the date, size, byte count and parent path at their defaults.
        /// </summary>
        public DisplayProgress(string fileName, string displayText, string fullPath, FileListStatus status)
        {
            FileName = fileName;
            DisplayText = displayText;
            FullPath = fullPath;
            FileStatus = status;
        }
        public DisplayProgress(string fileName, DateTime displayDate, string fullPath, FileListStatus status, string parentPath)
        {
            FileName = fileName;
            DisplayDate = displayDate;
            // The display text is the time since displayDate.
            DisplayText = displayDate.ToTimeSinceString();
            FullPath = fullPath;
            FileStatus = status;
            ParentPath = parentPath;
        }

        public DisplayProgress(ITransferProgress progress)
        {
            FileName = progress.FileName;
            // Position and length are each humanized with one decimal place and joined by " of ".
            // The status is always Syncing, and the date and size stay at their defaults.
            DisplayText = ByteSizeHelper.HumanizeByte(DecimalPlaces.OneDecimal, progress.TransferPosition) + " of " +
                          ByteSizeHelper.HumanizeByte(DecimalPlaces.OneDecimal, progress.TransferLength);
            FullPath = progress.FullPath;
            FileStatus = FileListStatus.Syncing;
        }

        /// <summary>
        /// Any status not listed, such as Synced, maps to an empty string.
        /// </summary>
        public string FileStatusToString(FileListStatus status)
        {
            switch (status)
            {
                case FileListStatus.None:
                    return Strings.RecentFileListWaitingText;
                case FileListStatus.Paused:
                    return Strings.RecentFileListPausedText;
                case FileListStatus.Syncing:
                    return Strings.RecentFileListSyncingText;
                case FileListStatus.InitialSyncing:
                    return Strings.RecentFileListInitialSyncingText;
                default:
                    return string.Empty;
            }
        }

        public DisplayProgress(FinalizedRecord record, FileListStatus status)
        {
            // The record's timestamp is converted to local time before it is used as both the date
            // and the source of the relative-time text.
            var displayDate = record.RecordLastModified.ToLocalTime().DateTime;
            FileName = record.Name;
            DisplayDate = displayDate;
            FullPath = record.Path;
            FileStatus = status;
            ParentPath = record.ParentPath;
            FileSize = ByteSizeHelper.HumanizeByte(DecimalPlaces.OneDecimal, record.Size);
            FileSizeInByte = record.Size;
            var dateDif = displayDate.ToTimeSinceString();
            // The display text is the humanized size and the relative time, separated by a padded
            // bar.
            DisplayText = FileSize + "  |  " + dateDif;
        }

        public DisplayProgress(UploadFailedItem item, FileListStatus status)
        {
            // The name is the last segment of the client path. The parent path is left unset.
            FileName = System.IO.Path.GetFileName( item.ClientPath);
            var displayDate = item.RecordFailedTime.ToLocalTime().DateTime;
            DisplayDate = displayDate;
            FullPath = item.ClientPath;
            FileStatus = status;
            FileSize = ByteSizeHelper.HumanizeByte(DecimalPlaces.OneDecimal, item.FileSize);
            FileSizeInByte = item.FileSize;
            DisplayText = FileSize + "  |  " + Strings.FileStatusUploadFailed;
        }

        public DisplayProgress(ITransferProgress progress, FileListStatus status, bool initialSyncing)
        {
            // For Synced, the text shows relative time. Otherwise initialSyncing overrides the
            // status label. Example: status Syncing with initialSyncing true gives the size
            // followed by the initial-syncing text.
            var evtDate = progress.LastActivity.ToLocalTime();
            FileName = progress.FileName;
            DisplayDate = evtDate;
            FullPath = progress.FullPath;
            FileStatus = status;
            FileSize = ByteSizeHelper.HumanizeByte(DecimalPlaces.OneDecimal, progress.TransferLength);
            FileSizeInByte = progress.TransferLength;
            // The parent path is set only for synced items, using the directory that contains
            // FullPath.
            if (status == FileListStatus.Synced)
                ParentPath = System.IO.Directory.GetParent(progress.FullPath).ToString();
            DisplayText = FileSize + "  |  " + (status == FileListStatus.Synced ? evtDate.ToTimeSinceString() : initialSyncing ? FileStatusToString(FileListStatus.InitialSyncing) : FileStatusToString(status));
        }

        /// <summary>
        /// No date is set, so the text is the size followed by the status label.
        /// </summary>
        public DisplayProgress(string fileName, string fullPath,  long fileSize, FileListStatus status)
        {
            FileName = fileName;
            FullPath = fullPath;
            FileStatus = status;
            FileSize = ByteSizeHelper.HumanizeByte(DecimalPlaces.OneDecimal, fileSize);
            FileSizeInByte = fileSize;
            DisplayText = FileSize + "  |  " + FileStatusToString(status); 
        }

        /// <summary>
        /// Copies everything except FileSizeInByte and RefreshThumbnailImage. Because FullPath and
        /// FileStatus are copied, this instance compares equal to updateFrom afterwards.
        /// </summary>
        public void Update(DisplayProgress updateFrom)
        {
            FileName = updateFrom.FileName;
            DisplayDate = updateFrom.DisplayDate;
            FullPath = updateFrom.FullPath;
            FileStatus = updateFrom.FileStatus;
            FileSize = updateFrom.FileSize;
            ParentPath = updateFrom.ParentPath;
            DisplayText = updateFrom.DisplayText;
        }

        public override string ToString()
        {
            return FullPath;
        }

        public static bool operator ==(DisplayProgress x, DisplayProgress y)
        {
            return IsEqual(x, y);
        }

        public static bool operator !=(DisplayProgress x, DisplayProgress y)
        {
            return !IsEqual(x, y);
        }

        /// <summary>
        /// Combines the same two fields that IsEqual compares, so equal instances hash alike.
        /// Update can change both fields, which changes the hash.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 1460282102;
            hashCode = hashCode * -1521134295 + FullPath.GetHashCode();
            hashCode = hashCode * -1521134295 + FileStatus.GetHashCode();
            return hashCode;
        }

        public override bool Equals(object obj)
        {
            var other = obj as DisplayProgress;
            return IsEqual(this, other);
        }

        public bool Equals(DisplayProgress other)
        {
            return IsEqual(this, other);
        }

        /// <summary>
        /// The reference check also covers two null arguments. Only then does a single null make
        /// the pair unequal.
        /// </summary>
        private static bool IsEqual(DisplayProgress x, DisplayProgress y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            return x.FullPath == y.FullPath && x.FileStatus == y.FileStatus;
        }
    }
}
