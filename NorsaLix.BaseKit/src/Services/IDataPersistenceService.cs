/*
 * Stores typed objects under names, fills existing objects from them, deletes them, writes streams
 * to local files and lists files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace NorsaLix.BaseKit.Services
{
    public interface IDataPersistenceService
    {
        void Save<T>(string name, T data);
        T Load<T>(string name) where T : class;
        void Populate<T>(string name, Object target) where T : class;
        void Delete(string name);
        Task<string> SaveFileFromStreamAsync(Stream stream, string localFilename);
        List<string> GetAllFiles();
    }
}
