/*
 * Stores and retrieves four DTO types through IDataPersistenceService by adding a type-specific
 * suffix to the caller's id, so one id can hold one record of each type. Load and Save both run on
 * the thread pool and dispatch on the exact type of T. They share one cached service instance,
 * fetched from the XLabs Resolver the first time either method needs it. IDataPersistenceService
 * therefore has to be registered before the first Load or Save.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

using XLabs.Ioc;

using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Services;

namespace NorsaLix.BaseKit.DAL
{
    /// <summary>
    /// Saves each type under the id plus a suffix: setup "_set", config "_conf", mapping "_map",
    /// certificate "_pem".
    /// </summary>
    public class FileRepo : IRepository
    {
        #region Private Fields

        /// <summary>
        /// Stays null until the first Load or Save reaches PersitanceService, and every later call
        /// reuses the same instance.
        /// </summary>
        private IDataPersistenceService _persistanceService;

        #endregion

        #region Private Properties

        /// <summary>
        /// Resolved on first use and then cached.
        /// </summary>
        private IDataPersistenceService PersitanceService
        {
            get
            {
                if (_persistanceService != null)
                {
                    return _persistanceService;
                }
                // The assignment expression stores the resolved instance and returns it in one
                // step, so later reads take the early return.
                return _persistanceService = Resolver.Resolve<IDataPersistenceService>();
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Runs on the thread pool. For any type not listed it returns null.
        /// </summary>
        public Task<T> Load<T>(string id) where T : class
        {
            return Task.Run(() =>
            {
                Type type = typeof(T);
                // The checks compare exact types, so a subclass of a listed type, passed as T,
                // matches no branch and gets null.
                if (type == typeof(DeviceSetup))
                {
                    // The cast through object lets the concrete result be returned as T. Because T
                    // is exactly DeviceSetup here, the as conversion keeps any non-null result.
                    // For example, Load<DeviceSetup>("42") reads key "42_set".
                    return (object)PersitanceService.Load<DeviceSetup>(id + "_set") as T;
                }
                if (type == typeof(OnBoardingConfig))
                {
                    return (object)PersitanceService.Load<OnBoardingConfig>(id + "_conf") as T;
                }
                if (type == typeof(ServiceMapping))
                {
                    return (object)PersitanceService.Load<ServiceMapping>(id + "_map") as T;
                }
                if (type == typeof(Certificate))
                {
                    return (object)PersitanceService.Load<Certificate>(id + "_pem") as T;
                }
                // T is constrained to class, so this is null.
                return default(T);
            });
        }

        /// <summary>
        /// Unlisted types are silently not saved. The result is always 0.
        /// </summary>
        public Task<int> Save<T>(string key, T item)
        {
            return Task.Run(() =>
            {
                Type type = typeof(T);
                // Save has no class constraint, so value types can reach this chain too. They
                // match no branch and nothing is stored. For example, Save("42", certificate)
                // writes key "42_pem".
                if (type == typeof(DeviceSetup))
                {
                    // The suffix must match the one used in Load, or saved data is not found.
                    PersitanceService.Save<T>(key + "_set", item);
                }
                else if (type == typeof(OnBoardingConfig))
                {
                    PersitanceService.Save<T>(key + "_conf", item);
                }
                else if (type == typeof(Certificate))
                {
                    PersitanceService.Save<T>(key + "_pem", item);
                }
                else if (type == typeof(ServiceMapping))
                {
                    PersitanceService.Save<T>(key + "_map", item);
                }
                // Callers can't tell from the result whether anything was written.
                return 0;
            });
        }

        public Task<List<T>> LoadAll<T>() where T : class
        {
            throw new NotImplementedException();
        }

        public Task<T> Load<T>(Expression<Func<T, bool>> selector) where T : class
        {
            throw new NotImplementedException();
        }

        public Task Update<T>(T item)
        {
            throw new NotImplementedException();
        }

        public Task SaveAll<T>(List<T> items)
        {
            throw new NotImplementedException();
        }

        public Task InsertAllOrUpdate<T>(List<T> items)
        {
            throw new NotImplementedException();
        }

        public Task<bool> Delete<T>(T item)
        {
            throw new NotImplementedException();
        }

        public Task DeleteAll<T>()
        {
            throw new NotImplementedException();
        }

        public List<T> Query<T>(string query, params object[] args) where T : class
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
