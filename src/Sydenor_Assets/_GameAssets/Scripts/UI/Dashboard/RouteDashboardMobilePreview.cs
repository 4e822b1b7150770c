/*
 * Draws a small horizontal strip of gray rounded tiles with a tiled frame image over it that marks
 * the visible part of a scroll view. Set rebuilds the tiles, sizes the strip and the frame from
 * the ratio of content width to viewport width, and records where the frame starts.
 * UpdateFramePosition then shifts the frame from that start as the scroll offset changes, so Set
 * must run first.
 */
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard {
    public class RouteDashboardMobilePreview : UIView {
        
        private const string frameImage = "Images/mobileDashboardPreviewRect";

        private const int tilePreviewHeight = 16;
        private const int minWidth = 200;
        private const int maxWidth = 400;
        private const int height = 24;

        /// <summary>
        /// These are placeholders until Set assigns the real tile width and spacing.
        /// </summary>
        private float tilePreviewWidth = float.MinValue;
        private float tilePreviewSpacing = float.MinValue;

        private UIRect tilesRect;
        private UIImage frame;
        private HorizontalLayoutGroup layout;
        /// <summary>
        /// Frame position recorded at the end of Set; it is the origin and the left limit for
        /// scrolling.
        /// </summary>
        private Vector2 initPos;

        protected override void Initialize() {
            base.Initialize();
            BackgroundColor = Colors.Black70;
            SetCornerRadius(tilePreviewHeight);
            Size = Vector2.zero;
            tilesRect = UIRect.Create<UIRect>(transform);
            layout = tilesRect.AddComponent<HorizontalLayoutGroup>();
            frame = UIRect.Create<UIImage>(transform);
            frame.Sprite = Resources.Load<Sprite>(frameImage);
            frame.ImageComponent.type = Image.Type.Tiled;
            frame.Size = new Vector2(0f, height - 6f);
        }

        public void Set(int tileCount, float scrollViewWidth, float contentWidth) {
            Clear();
            tilePreviewWidth = 62f;
            tilePreviewSpacing = 5.6000004f;
            layout.spacing = tilePreviewSpacing;
            // Outer padding on both sides plus the tiles and the gaps between them. For example, 4
            // tiles give 11.2 + 248 + 16.8 = 276, and 6 tiles give 411.2, which the clamp below
            // cuts to maxWidth 400.
            float contentSize = 2*tilePreviewSpacing + tileCount * tilePreviewWidth + (tileCount - 1) * tilePreviewSpacing;
            // Ratio of content width to viewport width. With content 2000 and viewport 1000 the
            // scale is 2, so the frame below becomes half the strip width: 276 / 2 = 138.
            float scale = contentWidth / scrollViewWidth;
            tilesRect.Height = tilePreviewHeight;

            contentSize = contentSize > maxWidth ? maxWidth : contentSize;
            Width = contentSize;
            Height = height;
            // Tiles sit inside the padding on both sides, for example 276 - 11.2 = 264.8.
            tilesRect.Width = Width - 2*tilePreviewSpacing;
            
            for (int i = 0; i < tileCount; i++) {
                CreateTilePreview();
            }
            tilesRect.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 0f, 0f);

            frame.Width = contentSize/scale;
            frame.Layout(0f, 0.5f, 0f, 0.5f, 2f, 0f, 0f, 0f);
            initPos = frame.Position;
        }

        private void Clear() {
            // Unity defers Destroy to the end of the frame, so childCount does not change while
            // this loop runs.
            for (int i = 0; i < tilesRect.transform.childCount; i++) {
                Destroy(tilesRect.transform.GetChild(i).gameObject);
            }
        }

        private void CreateTilePreview() {
            UIView tilePreview = UIRect.Create<UIView>(tilesRect.transform);
            tilePreview.Size = new Vector2(tilePreviewWidth, tilePreviewHeight);
            tilePreview.BackgroundColor = Colors.Gray33;
            tilePreview.SetCornerRadius(tilePreviewHeight / 2f);
        }

        public void UpdateFramePosition(float scrollViewWidth, float offset) {
            // Because frame.Width is contentSize * scrollViewWidth / contentWidth, this scale
            // equals contentWidth / contentSize and maps content pixels to strip pixels. With 2000
            // and 276, a scroll offset of -500 moves the frame 69 units to the right.
            float scale = scrollViewWidth / frame.Width;
            Vector2 newFramePosition = initPos;
            newFramePosition.x = initPos.x - offset / scale;
            // The frame is clamped between its start position and the strip's right edge, keeping
            // a 2-unit margin at the end.
            if (newFramePosition.x < initPos.x) {
                newFramePosition.x = initPos.x;
            }
            if (newFramePosition.x > initPos.x + Width - frame.Width - 2) {
                newFramePosition.x = initPos.x + Width - frame.Width - 2; 
            }
            frame.Position = newFramePosition;
        }
    }
}
