/*
 * Shared search filter fields: a category id and a result limit, which starts at 50.
 */
namespace Sydenor.Backend.Category
{
    public abstract class BaseSearchFilter
    {
        public int CategoryId { get; set; }
        public int Limit { get; set; } = DefaultLimit;

        public const int DefaultLimit = 50;
    }
}
