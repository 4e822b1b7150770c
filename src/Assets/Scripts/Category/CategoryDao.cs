/*
 * Persists one user's category list as JSON in storage. The key is built from the user id, the
 * type string and "categories", so different category types for the same user sit under separate
 * keys. Loads fall back to an empty list when nothing is stored.
 */
using System;
using System.Collections.Generic;
using PeldaRia.Utils;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Category
{
    public class CategoryDao : BaseDao
    {
        /// <summary>
        /// One shared instance is returned by every empty load, so callers must not add to it or
        /// later empty loads would see those items.
        /// </summary>
        private static readonly List<CategoryData> EmptyCategoriesList = new List<CategoryData>();

        private readonly String type;
        private readonly int userId;

        public CategoryDao(String type, int userId) : base(null)
        {
            // The type is part of the storage key, so null and empty are both rejected.
            if (string.IsNullOrEmpty(type))
            {
                throw new ArgumentNullException("type");
            }
            this.type = type;
            this.userId = userId;
        }

        public List<CategoryData> LoadCategories()
        {
            return storage.LoadJson<List<CategoryData>>(this.GetCategoriesKey()) ?? EmptyCategoriesList;
        }

        public override void RemoveAll()
        {
            storage.Delete(this.GetCategoriesKey());
        }

        public void SaveCategories(IEnumerable<CategoryData> categories)
        {
            if (categories == null)
            {
                throw new ArgumentNullException("categories");
            }
            // The sequence is written as given; loading reads it back as a List.
            storage.SaveJson(this.GetCategoriesKey(), categories);
        }

        private string GetCategoriesKey()
        {
            return StorageManager.CreateUserKey(userId, this.type, "categories");
        }
    }
}
