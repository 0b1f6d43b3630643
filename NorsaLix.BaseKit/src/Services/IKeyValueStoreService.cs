/*
 * Key-value store with separate string and object paths for save, load and remove; a settable
 * string-to-string Store dictionary is also exposed.
 */
using System;
using System.Collections.Generic;

namespace NorsaLix.BaseKit.Services
{
    public interface IKeyValueStoreService
    {
        Dictionary<string, string> Store { get; set; }
        void Save(string key, string value);
        void SaveObject(string key, System.Object value);
        string Load(string key);
        System.Object LoadObject(string key);
        void Remove(string key);
        void RemoveObject(string key);
    }
}
