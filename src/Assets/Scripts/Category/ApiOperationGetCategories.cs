/*
 * Subclasses of this abstract operation share one parser that turns a JSON array response into a
 * read-only list of CategoryData through CategoryDataFactory.
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Category
{
    public abstract class ApiOperationGetCategories : ApiOperation<IReadOnlyList<CategoryData>>
    {
        protected override IReadOnlyList<CategoryData> ParseResultArray(IList<object> json)
        {
            // A null array gives an empty list rather than null.
            return CategoryDataFactory.ParseCategoryList(json);
        }

        protected ApiOperationGetCategories() : base(null) { }
    }
}
