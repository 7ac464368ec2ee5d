using System.Linq.Expressions;
using SQLite;

namespace Welletec.Cloud.Core.Data
{
    /// <summary>
    /// Access to one table of a <see cref="Welletec.Cloud.Net.Database"/>.
    /// </summary>
    public class DbTable<T> where T : new()
    {
        protected SQLiteAsyncConnection Connection { get; }

        public DbTable(SQLiteAsyncConnection connection)
        {
            Connection = connection;
        }

        public Task Initialize()
        {
            return Connection.CreateTableAsync<T>();
        }

        public AsyncTableQuery<T> AsQuery()
        {
            return Connection.Table<T>();
        }

        public Task<List<T>> All()
        {
            return Connection.Table<T>().ToListAsync();
        }

        public Task<List<T>> QueryAll()
        {
            return Connection.Table<T>().ToListAsync();
        }

        public Task<List<T>> QueryAll(Expression<Func<T, bool>> predicate)
        {
            return Connection.Table<T>().Where(predicate).ToListAsync();
        }

        public Task<int> Count(Expression<Func<T, bool>> predicate)
        {
            return Connection.Table<T>().CountAsync(predicate);
        }

        public Task<List<T>> Query(string sql, params object[] args)
        {
            return Connection.QueryAsync<T>(sql, args);
        }

        public Task<int> Execute(string sql, params object[] args)
        {
            return Connection.ExecuteAsync(sql, args);
        }

        public Task<int> Add(T item)
        {
            return Connection.InsertAsync(item);
        }

        public Task<int> AddOrUpdate(T item)
        {
            return Connection.InsertOrReplaceAsync(item);
        }

        public Task AddRange(IEnumerable<T> items, bool runInTransaction)
        {
            return Connection.InsertAllAsync(items, "OR REPLACE", runInTransaction);
        }

        public Task<int> Update(T item)
        {
            return Connection.UpdateAsync(item);
        }

        public Task<int> UpdateRange(IEnumerable<T> items)
        {
            return Connection.UpdateAllAsync(items);
        }

        public Task<int> Delete(T item)
        {
            return Connection.DeleteAsync(item);
        }

        public Task<int> DeleteWhere(Expression<Func<T, bool>> predicate)
        {
            return Connection.Table<T>().DeleteAsync(predicate);
        }

        public Task<int> DeleteAll()
        {
            return Connection.DeleteAllAsync<T>();
        }
    }
}
