/*
 * Keeps strings and arbitrary objects in two separate in-memory dictionaries that live as long as
 * this instance. Loads return null for a null or unknown key, and removals ignore null, empty or
 * whitespace-only keys.
 */
using System;
using System.Collections.Generic;

namespace NorsaLix.BaseKit.Services.Impl
{
    public class KeyValueStoreServiceImpl : IKeyValueStoreService
    {
        public Dictionary<string, string> Store { get; set; }
        Dictionary<string, object> ObjectsStore { get; set; }

        public KeyValueStoreServiceImpl()
        {
            Store = new Dictionary<string, string>();
            ObjectsStore = new Dictionary<string, object>();
        }
        public string Load(string key)
        {
            if (key != null && Store.ContainsKey(key))
            {
                return Store[key];
            }
            else
            {
                return null;
            }
        }

        public void Save(string key, string value)
        {
            // Overwrites any existing value; a null key makes the Dictionary throw
            // ArgumentNullException.
            Store[key] = value;
        }

        public void Remove(string key)
        {
            // The trimmed form is used only for this check, and the key is removed exactly as
            // given, so " a" does not remove "a".
            if (!string.IsNullOrEmpty(key?.Trim()))
            {
                Store.Remove(key);
            }
        }

        public void SaveObject(string key, object value)
        {
            ObjectsStore[key] = value;
        }

        public object LoadObject(string key)
        {
            if (key != null && ObjectsStore.ContainsKey(key))
            {
                return ObjectsStore[key];
            }
            else
            {
                return null;
            }
        }

        public void RemoveObject(string key)
        {
            if (!string.IsNullOrEmpty(key?.Trim()))
            {
                ObjectsStore.Remove(key);
            }
        }
    }
}
