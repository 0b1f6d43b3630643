/*
 * Generic asynchronous data-access contract for loading, saving, updating and deleting entities of
 * any type, plus a raw query.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace NorsaLix.BaseKit.DAL
{
    public interface IRepository
    {
        Task<List<T>> LoadAll<T>() where T : class;
        Task<T> Load<T>(string id) where T : class;
        Task<T> Load<T>(Expression<Func<T, bool>> selector) where T : class;
        Task Update<T>(T item);
        Task<int> Save<T>(string key, T item);
        Task SaveAll<T>(List<T> items);
        Task InsertAllOrUpdate<T>(List<T> items);
        Task<bool> Delete<T>(T item);
        Task DeleteAll<T>();
        /// <summary>
        /// The only synchronous member; query arguments arrive as a params array.
        /// </summary>
        List<T> Query<T>(string query, params object[] args) where T : class;
    }
}
