/*
 * Message carrying a category list; its protected constructor means instances come from derived
 * message types.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.Category
{
    public class CategoriesRefreshedMessage
    {
        public IReadOnlyList<CategoryData> Categories { get; }

        protected CategoriesRefreshedMessage(IReadOnlyList<CategoryData> categories)
        {
            this.Categories = categories;
        }
    }
}
