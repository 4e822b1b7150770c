/*
 * Mutable data holder for a child's placement in its parent: an anchor and a pivot per axis, plus
 * four edge insets. Because it is a class, a shared instance changed after use is seen by every
 * holder of it.
 */
namespace PeldaRia.UI
{
    /// <summary>
    /// Class that defines anchor and pivot normalized values in the parent's rect.
    /// </summary>
    public class LayoutParams
    {
        public float anchorX;
        public float anchorY;
        public float pivotX;
        public float pivotY;

        public float leftInset;
        public float topInset;
        public float rightInset;
        public float bottomInset;

        /// <summary>
        /// Leaves all eight values at zero.
        /// </summary>
        public LayoutParams()
        {
        }

        /// <summary>
        /// The insets default to zero, so a caller who passes only anchor and pivot gets no edge
        /// offsets.
        /// </summary>
        public LayoutParams(float anchorX, float anchorY, float pivotX, float pivotY, float leftInset = 0f, float topInset = 0f, float rightInset = 0f, float bottomInset = 0f)
        {
            this.anchorX = anchorX;
            this.anchorY = anchorY;
            this.pivotX = pivotX;
            this.pivotY = pivotY;
            this.leftInset = leftInset;
            this.topInset = topInset;
            this.rightInset = rightInset;
            this.bottomInset = bottomInset;
        }
    }
}
