/*
 * Describes one byte range of a cloud-filter transfer and cuts a requested range into such ranges.
 * Chunk walks the range and calls CloneToChunk for each piece, which copies the path, priority,
 * and connection and transfer keys into a new DataInfo with its own Id and range. GetChunkSize
 * sets the piece size, and HydrationProgressService also uses it to size its read buffer.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using static Welletec.Cloud.CloudSyncEngine.CseApi;

namespace Welletec.Cloud.UI.Models
{
    public class DataInfo
    {
        public string Id;
        public string Targetpath;
        public string NormalizedPath;
        public long FileOffset;
        public long Length;
        public byte PriorityHint;
        public long RangeStart;
        public long RangeEnd;
        public CF_CONNECTION_KEY ConnectionKey;
        public CF_TRANSFER_KEY TransferKey;
        public CF_REQUEST_KEY RequestKey;
        public CancellationTokenSource CancellationTokenSource;
        public bool isCompleted = false;
        public System.Guid guid = System.Guid.NewGuid();
        /// <summary>
        /// Always returns 2097152 (2 MiB): the inner Min keeps the value at or below int.MaxValue,
        /// and the outer Max keeps it at or above 4096.
        /// </summary>
        public static int GetChunkSize()
        {
            return Math.Max(Math.Min(2097152, int.MaxValue), 4096);
        }
        public static DataInfo CloneToChunk(string normalizedPath, byte priorityHint, CF_CONNECTION_KEY connectionKey, CF_TRANSFER_KEY transferKey, 
            long requiredFileOffset, long requiredLength, string targetPath)
        {
            var data = new DataInfo();
            data.NormalizedPath = normalizedPath;
            data.PriorityHint = priorityHint;
            data.ConnectionKey = connectionKey;
            data.TransferKey = transferKey;
            // Id joins path, offset and length with '!', so path \a.txt at offset 0 with length
            // 4096 gives \a.txt!0!4096. Two chunks of the same range share an Id, while guid is
            // new for each instance.
            data.Id = normalizedPath + '!' + requiredFileOffset.ToString() + '!' + requiredLength.ToString();
            data.FileOffset = requiredFileOffset;
            data.RangeStart = requiredFileOffset;
            // RangeEnd is exclusive: offset 4096 with length 4096 gives RangeStart 4096 and
            // RangeEnd 8192.
            data.RangeEnd = (requiredFileOffset + requiredLength);
            data.Targetpath = targetPath;
            return data;
        }
        /// <summary>
        /// Splits the requested range into chunks of at most 2 MiB starting at requiredFileOffset,
        /// so 5 MiB gives 2, 2 and 1 MiB. Because the loop is do-while, a length of 0 still yields
        /// one chunk of length 0.
        /// </summary>
        public static IEnumerable<DataInfo> Chunk(string normalizedPath, byte priorityHint, CF_CONNECTION_KEY connectionKey, CF_TRANSFER_KEY transferKey,
            long requiredFileOffset, long requiredLength, string targetPath)
        {
            long offset = requiredFileOffset;
            long end = requiredFileOffset + requiredLength;
            do
            {   // Compute the future values
                var length = Math.Min(DataInfo.GetChunkSize(), end - offset);
                yield return CloneToChunk(normalizedPath, priorityHint, connectionKey, transferKey, offset, length, targetPath);
                // Prepare for the next round
                offset += length;
            } while (offset < end);
        }
    }
}
