/*
 * Kinds of route recommendation, with Unknown at 0, so a default value names no kind.
 */
namespace Sydenor.Backend.Route.Recommendation
{
    public enum RecommendationType
    {
        Unknown = 0,
        Online = 1,
        Friend = 2,
        Featured = 3,
        Challenge = 4,
        Career = 5
    }
}
