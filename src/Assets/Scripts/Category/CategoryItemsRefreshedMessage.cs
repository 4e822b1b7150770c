/*
 * Abstract base for messages that pair a category id with the item list fetched for it; T must
 * derive from BaseData.
 */
using System.Collections.Generic;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Category
{
    public abstract class CategoryItemsRefreshedMessage<T> where T : BaseData
    {
        public int CategoryId { get; }
        public IReadOnlyList<T> Data { get; }

        protected CategoryItemsRefreshedMessage(int categoryId, IReadOnlyList<T> data)
        {
            this.CategoryId = categoryId;
            this.Data = data;
        }
    }
}
