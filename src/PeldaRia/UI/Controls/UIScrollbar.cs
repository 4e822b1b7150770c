/*
 * Builds a Unity Scrollbar on this view, with a light grey child Handle view as its draggable
 * graphic, and exposes the bar's direction and a Thickness measured across that direction.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    /// <summary>
    /// Provides UI implementation of the Unity scrollbar.
    /// </summary>
    public class UIScrollbar : UIView
    {
        #region Constants
        public const float DefaultThickness = 20;
        #endregion

        #region Properties
        public Scrollbar ScrollbarComponent { get; private set; }

        public UIView Handle { get; private set; }

        public Scrollbar.Direction Direction
        {
            get { return ScrollbarComponent.direction; }
            set { ScrollbarComponent.direction = value; }
        }

        public bool Vertical
        {
            get
            {
                return Direction == Scrollbar.Direction.BottomToTop || Direction == Scrollbar.Direction.TopToBottom;
            }
        }

        public bool Horizontal
        {
            get
            {
                return Direction == Scrollbar.Direction.LeftToRight || Direction == Scrollbar.Direction.RightToLeft;
            }
        }

        /// <summary>
        /// Vertical bars are thick in Width and horizontal ones in Height, so set Direction before
        /// Thickness or the value lands on the other axis.
        /// </summary>
        public float Thickness
        {
            get
            {
                if (Vertical)
                {
                    return Width;
                }

                return Height;
            }

            set
            {
                if (Vertical)
                {
                    Width = value;
                }
                else
                {
                    Height = value;
                }
            }
        }

        #endregion

        #region Initialization
        protected override void Initialize()
        {
            base.Initialize();

            Handle = Create<UIView>(transform, "Handle");
            Handle.BackgroundColor = new Color(0.8F, 0.8F, 0.8F);

            ScrollbarComponent = AddComponent<Scrollbar>();
            // The Handle's image is the graphic the Scrollbar tints for its states, and its
            // RectTransform is the rect the Scrollbar moves and resizes to show the position.
            ScrollbarComponent.targetGraphic = Handle.ImageComponent;
            ScrollbarComponent.handleRect = Handle.RectTransform;
            ScrollbarComponent.direction = Scrollbar.Direction.BottomToTop;

            // Direction is BottomToTop at this point, so this sets Width.
            Thickness = DefaultThickness;
        }
        #endregion
    }
}
