using System;
using System.ComponentModel;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Progress of one file transfer.
    /// </summary>
    public interface ITransferProgress : INotifyPropertyChanged
    {
        string FileName { get; }

        string FullPath { get; }

        bool IsUpload { get; }

        bool InProgress { get; }

        long TransferPosition { get; }

        long AbsoluteTransferPosition { get; }

        long TransferLength { get; }

        DateTime LastActivity { get; }

        /// <summary>
        /// Takes over the figures of a newer report of the same transfer.
        /// </summary>
        void UpdateFrom(ITransferProgress progress);
    }
}
