using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SQLite;
using Xamarin.Essentials;

namespace Scope.MLog.Installer.LocalStore
{
    /// <summary>
    /// Repository over sqlite-net. Every entity type lives in the same database file in the app's
    /// data folder; its table is created the first time the type is used.
    /// </summary>
    public class LocalRepository<T> : ILocalRepository<T> where T : new()
    {
        const string DatabaseFile = "mlog.db3";

        // One per entity type: the database file this type's table was created in.
        static string tableCreatedIn;

        public async Task<List<T>> Get()
        {
            return await Connection().Table<T>().ToListAsync();
        }

        public async Task<T> Get(int localKey)
        {
            return await Connection().FindAsync<T>(localKey);
        }

        public async Task<T> Get(Expression<Func<T, bool>> predicate)
        {
            return await Connection().Table<T>().Where(predicate).FirstOrDefaultAsync();
        }

        public async Task Insert(T entity)
        {
            await Connection().InsertAsync(entity);
        }

        public async Task Update(T entity)
        {
            await Connection().UpdateAsync(entity);
        }

        public async Task Delete(T entity)
        {
            await Connection().DeleteAsync(entity);
        }

        public async Task ClearData()
        {
            await Connection().DeleteAllAsync<T>();
        }

        public AsyncTableQuery<T> AsQueryable()
        {
            return Connection().Table<T>();
        }

        /// <summary>
        /// Connections to the same file share one pooled sqlite connection, so a new one per call
        /// is cheap; the table is made once per file.
        /// </summary>
        SQLiteAsyncConnection Connection()
        {
            var file = Path.Combine(FileSystem.AppDataDirectory, DatabaseFile);
            var connection = new SQLiteAsyncConnection(file);

            if (tableCreatedIn != file)
            {
                var database = connection.GetConnection();
                using (database.Lock())
                {
                    database.CreateTable<T>();
                }
                tableCreatedIn = file;
            }

            return connection;
        }
    }
}
