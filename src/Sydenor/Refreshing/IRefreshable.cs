/*
 * A single asynchronous refresh, shared here by the network-checking and user managers.
 */
using System.Threading.Tasks;

namespace Sydenor.Backend.Refreshing
{
    public interface IRefreshable
    {
        Task RefreshAsync();
    }
}
