/*
 * Reads uploaded finalized records from the sync database, newest first, either a page at a time
 * or all at once. Both queries keep only rows that have a checksum, have IsUpload = 1, and were
 * last modified no earlier than a number of days before now. Paged reads go through GetPage into
 * GetFew, which also refreshes the cached total. Count stays zero until GetTotalCount or GetFew
 * has run.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Cloud.Core;
using Welletec.Cloud.Core.Data;

namespace Welletec.Cloud.UI.Models
{
    public class FinalizedItems
    {
        private readonly SyncDataContext _syncDataContext;
        /// <summary>
        /// Page size used by the two-argument GetPage overload.
        /// </summary>
        private readonly int _pageLimit = 100;

        /// <summary>
        /// Counts every record with a non-empty checksum, without the upload and date filters the
        /// queries apply.
        /// </summary>
        private int _totalCount;

        /// <summary>
        /// Positional parameters bind in order: cutoff time, LIMIT, OFFSET.
        /// </summary>
        private static readonly string GetPageQueryString =
            "SELECT * FROM FinalizedRecord WHERE Checksum IS NOT NULL AND IsUpload = 1 AND RecordLastModified >= ? " +
            "ORDER BY RecordLastModified DESC LIMIT ? OFFSET ? ";

        private static readonly string GetAllQueryString =
            "SELECT * FROM FinalizedRecord WHERE Checksum IS NOT NULL AND IsUpload = 1 AND RecordLastModified >= ? " +
            "ORDER BY RecordLastModified DESC ";

        public int Count => _totalCount;

        public FinalizedItems(SyncDataContext syncDataContext)
        {
            _syncDataContext = syncDataContext;
        }

        public async Task<int> GetTotalCount()
        {
            return _totalCount = await _syncDataContext.SyncDbProvider.FinalizedTable.Count(x
                => !string.IsNullOrEmpty(x.Checksum));
        }

        public async Task<List<FinalizedRecord>> GetPage(int fromDays, int pageIndex, int count)
        {
            // The offset uses the requested count as the page size; page 2 with count 30 starts
            // at 60.
            var offset = pageIndex * count;
            return await GetFew(fromDays, offset, count);
        }

        public async Task<List<FinalizedRecord>> GetPage(int fromDays, int pageIndex)
        {
            return await GetPage(fromDays, pageIndex, _pageLimit);
        }

        public async Task<List<FinalizedRecord>> GetFew(int fromDays, int startIndex, int count)
        {
            var offset = startIndex;
            // Refreshed on every read, so Count follows the table as pages load.
            _totalCount = await _syncDataContext.SyncDbProvider.FinalizedTable.Count(x
                => !string.IsNullOrEmpty(x.Checksum));

            // The cutoff keeps the time of day: with fromDays 7 at 14:00, records modified since
            // 14:00 seven days earlier qualify.
            System.DateTimeOffset currentDay = System.DateTime.Now.AddDays(-fromDays);
            // A null query result becomes an empty list, so callers can iterate without a null
            // check.
            return await _syncDataContext.SyncDbProvider.FinalizedTable.Query(GetPageQueryString, currentDay.LocalDateTime, count, offset)
                .ConfigureAwait(false) ?? new List<FinalizedRecord>();
        }

        public async Task<List<FinalizedRecord>> GetAll(int fromDays)
        {
            System.DateTimeOffset currentDay = System.DateTime.Now.AddDays(-fromDays);
            return await _syncDataContext.SyncDbProvider.FinalizedTable.Query(GetAllQueryString,
                currentDay.LocalDateTime).ConfigureAwait(false);
        }
    }
}
