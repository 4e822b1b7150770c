/*
 * Stores one user's category items of one type as a single JSON dictionary keyed by item id, so
 * every operation loads the whole dictionary, changes it and writes it back. Each item lists the
 * categories it belongs to, and one item can belong to several. Save methods return the number of
 * stored items, which the manager uses to decide when to trim the store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.Utils;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Category
{
    public class CategoryItemDataBase : RefreshableData
    {
        /// <summary>
        /// Ids of the categories this item is listed in.
        /// </summary>
        public List<int> Categories;
    }
    public class CategoryItemsDao<T> : BaseDao where T : CategoryItemDataBase, new()
    {
        private readonly string type;
        private readonly int userId;

        public CategoryItemsDao(int userId, String type, IStorageManager storage = null) : base(storage)
        {
            this.userId = userId;
            this.type = type;
        }

        /// <summary>
        /// Replaces the whole stored record under data.Id, with its category list taken exactly as
        /// given.
        /// </summary>
        public int AddOrUpdate(T data)
        {
            var container = this.LoadInternal();
            container[data.Id] = data;
            return this.SaveInternal(container);
        }

        /// <summary>
        /// Treats data as the complete current contents of categoryId. For example, with item 5
        /// stored in {1, 2}, a call for category 1 that lacks item 5 keeps item 5 stored with {2},
        /// while an incoming item 7 gets 1 added to its list.
        /// </summary>
        public int AddOrUpdate(IEnumerable<T> data, int categoryId)
        {
            var container = this.LoadInternal();

            foreach (var d in data)
            {
                if (d.Categories == null)
                {
                    d.Categories = new List<int>();
                }
                if (!d.Categories.Contains(categoryId))
                {
                    d.Categories.Add(categoryId);
                }

                T old;
                if (container.TryGetValue(d.Id, out old) && old.Categories != null)
                {
                    // The union keeps memberships in other categories that were stored earlier and
                    // that the incoming item does not mention.
                    d.Categories = d.Categories.Union(old.Categories).ToList();
                }
                container[d.Id] = d;
            }

            // Items missing from data lose categoryId but stay stored; only their Categories lists
            // change, not the dictionary, so the enumeration stays valid.
            foreach (var item in container)
            {
                if (item.Value.Categories != null && item.Value.Categories.Contains(categoryId) && !data.Any(x => x.Id == item.Key))
                {
                    container[item.Key].Categories.Remove(categoryId);
                }
            }

            return this.SaveInternal(container);
        }

        /// <summary>
        /// With no filter every item is removed; the return value is the count left after removal.
        /// </summary>
        public virtual int Delete(Func<T, bool> filter = null)
        {
            var container = this.LoadInternal();
            if (filter == null)
            {
                container.Clear();
            }
            else
            {
                // Ids are copied to a list first, because removing entries while enumerating
                // Values would throw.
                foreach (var id in container.Values.Where(filter).Select(d => d.Id).ToList())
                {
                    container.Remove(id);
                }
            }
            return this.SaveInternal(container);
        }

        public override void RemoveAll()
        {
            this.Delete();
        }

        public List<T> Load(Func<T, bool> filter = null)
        {
            // The filter is applied to every stored item after a full load.
            return filter != null ? this.LoadInternal().Values.Where(filter).ToList() : this.LoadInternal().Values.ToList();
        }

        public T Load(int id)
        {
            return this.LoadInternal().GetValueOrDefault(id);
        }

        protected int SaveInternal(Dictionary<int, T> data)
        {
            storage.SaveJson(this.GetKey(), data);
            return data.Count;
        }

        protected Dictionary<int, T> LoadInternal()
        {
            return storage.LoadJson<Dictionary<int, T>>(this.GetKey()) ?? new Dictionary<int, T>();
        }

        public string GetKey()
        {
            // The type string is used twice, as both parts of the key after the user id.
            return StorageManager.CreateUserKey(userId, type, type);
        }
    }
}
