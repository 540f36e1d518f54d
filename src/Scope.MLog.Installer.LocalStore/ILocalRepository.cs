using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SQLite;

namespace Scope.MLog.Installer.LocalStore
{
    /// <summary>
    /// One table of the device database, holding entities of type T.
    /// </summary>
    public interface ILocalRepository<T> where T : new()
    {
        Task<List<T>> Get();
        /// <summary>
        /// The row with this local key, or null.
        /// </summary>
        Task<T> Get(int localKey);
        /// <summary>
        /// The first row that matches the predicate, or null.
        /// </summary>
        Task<T> Get(Expression<Func<T, bool>> predicate);
        /// <summary>
        /// Inserts the entity and fills its LocalKey.
        /// </summary>
        Task Insert(T entity);
        Task Update(T entity);
        Task Delete(T entity);
        /// <summary>
        /// Removes every row of the table.
        /// </summary>
        Task ClearData();
        AsyncTableQuery<T> AsQueryable();
    }
}
