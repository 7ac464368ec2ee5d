using System.IO;
using ReactiveUI;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Progress of one file transfer as the sync passes report it.
    /// </summary>
    public class TransferProgress : ReactiveObject, ITransferProgress
    {
        private long _transferPosition;
        private long _transferLength;
        private DateTime _lastActivity;

        public TransferProgress(string fullPath, bool isUpload, long transferLength, long transferPosition)
        {
            FullPath = fullPath;
            IsUpload = isUpload;
            _transferLength = transferLength;
            _transferPosition = transferPosition;
            _lastActivity = DateTime.Now;
        }

        public string FileName => Path.GetFileName(FullPath);

        public string FullPath { get; }

        public bool IsUpload { get; }

        public bool InProgress => TransferPosition < TransferLength;

        public long TransferPosition
        {
            get => _transferPosition;
            private set
            {
                this.RaiseAndSetIfChanged(ref _transferPosition, value);
                this.RaisePropertyChanged(nameof(AbsoluteTransferPosition));
                this.RaisePropertyChanged(nameof(InProgress));
            }
        }

        public long AbsoluteTransferPosition => TransferPosition;

        public long TransferLength
        {
            get => _transferLength;
            private set => this.RaiseAndSetIfChanged(ref _transferLength, value);
        }

        public DateTime LastActivity
        {
            get => _lastActivity;
            private set => this.RaiseAndSetIfChanged(ref _lastActivity, value);
        }

        public void UpdateFrom(ITransferProgress progress)
        {
            TransferLength = progress.TransferLength;
            TransferPosition = progress.TransferPosition;
            LastActivity = progress.LastActivity;
        }
    }
}
