/*
 * Direction of a favourites change: Add is 0 and Remove is 1.
 */
namespace Sydenor.Backend.Route
{
    public enum OperationFavouriteType
    {
        Add = 0,
        Remove = 1
    }
}
