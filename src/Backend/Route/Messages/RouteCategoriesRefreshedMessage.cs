/*
 * Marks a category refresh as concerning route categories, passing the list unchanged to the base
 * message.
 */
using System.Collections.Generic;
using Sydenor.Backend.Category;

namespace Sydenor.Backend.Route.Messages
{
    public class RouteCategoriesRefreshedMessage : CategoriesRefreshedMessage
    {
        public RouteCategoriesRefreshedMessage(IReadOnlyList<CategoryData> categories) : base(categories)
        {
        }
    }
}
