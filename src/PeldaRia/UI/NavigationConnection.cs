/*
 * Immutable set of four neighbour indices, one per direction, each defaulting to -1 when not
 * given.
 */
namespace PeldaRia.UI
{
    public class NavigationConnection
    {
        public int Right { get; }
        public int Left { get; }
        public int Down { get; }
        public int Up { get; }

        public NavigationConnection(int right = -1, int left = -1, int down = -1, int up = -1)
        {
            Right = right;
            Left = left;
            Down = down;
            Up = up;
        }
    }
}
