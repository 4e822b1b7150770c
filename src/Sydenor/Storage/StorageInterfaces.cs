/*
 * Storage contracts: IDataEditable edits data of type T through a callback, IDataSerializable
 * turns an object into its data form, and IStorageManager reads and writes strings by key.
 */
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Storage
{
    public interface IDataEditable<T>
    {
        void Save(Action<T> dataActions);

        void SaveIf(Func<T, bool> dataActionsFunc);
    }

    public interface IDataSerializable<T>
    {
        T ToData();
    }

    public interface IStorageManager
    {
        string LoadString(string key);

        void SaveString(string key, string str);

        void MoveError(string key);

        void Delete(string key);

        void DeleteAll(string key);

        /// <summary>
        /// Takes a function from an int to a key string and returns an int, so the caller supplies
        /// the key pattern.
        /// </summary>
        int FindNewKey(Func<int, string> format);

        IEnumerable<string> GetSubKeys(string key, bool searchLeaves = true);
    }
}
