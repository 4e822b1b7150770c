/*
 * The response body of the gateway riders-count request, holding the rider count.
 */
using JetBrains.Annotations;

namespace Sydenor.Backend.Route
{
    [UsedImplicitly]
    public class RidersCountResponseData
    {
        public int Count { get; set; }
    }
}
