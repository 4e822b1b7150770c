/*
 * Message carrying the refreshed route categories as a read-only list, stored exactly as passed
 * in.
 */
using System.Collections.Generic;
using Sydenor.Backend.Category;

namespace Sydenor.Backend.Route
{
    public class RouteCategoriesRefreshedMessage
    {
        public IReadOnlyList<CategoryData> Categories { get; }

        public RouteCategoriesRefreshedMessage(IReadOnlyList<CategoryData> categories)
        {
            Categories = categories;
        }
    }
}
