/*
 * A pin variant for a group ride leader. It is a 39×45 black view holding a centred 30×35 pin
 * image, and the base icon is moved inside that image. A round black badge with a star is anchored
 * to the right edge. SetColor tints only the inner pin image.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.AltitudeChart
{
    public class GroupRideLeaderPinView : RiderPinView
    {
        private const int GroupRideLeaderIconSize = 14;
        private const int GroupRideLeaderIconBackgroundSize = 20;
        
        private const int BackgroundPinWidth = 39;
        private const int BackgroundPinHeight = 45;
        
        private const int ForegroundPinWidth = 30;
        private const int ForegroundPinHeight = 35;
        
        private const string GroupRideLeaderIcon = "Images/Icons/icon-leader-star";
        private const string RiderPinIcon = "Images/AltitudeChart/pin-rider";
        
        private UIView leaderIconBackground;
        private UIImage leaderIcon;
        private UIImage foreground;
        
        protected override void Initialize()
        {
            base.Initialize();

            Color = Colors.Black;
            
            //+---------------------+
            //| LEADER ICON SECTION |
            //+---------------------+
            
            foreground = UIRect.Create<UIImage>(transform);
            foreground.Sprite = Resources.Load<Sprite>(RiderPinIcon);
            foreground.Size = new Vector2(ForegroundPinWidth, ForegroundPinHeight);
            // Reparents the base class's icon into the foreground, so the icon draws over the
            // tinted pin image and moves with it.
            icon.Parent = foreground.transform;
            
            leaderIconBackground = UIRect.Create<UIView>(transform);
            leaderIconBackground.BackgroundColor = Colors.Black;
            leaderIconBackground.Size = new Vector2(GroupRideLeaderIconBackgroundSize, GroupRideLeaderIconBackgroundSize);
            // A radius of 10 on a 20-unit square makes the badge a circle.
            leaderIconBackground.SetCornerRadius(10);

            leaderIcon = UIRect.Create<UIImage>(leaderIconBackground.transform);
            leaderIcon.Sprite = Resources.Load<Sprite>(GroupRideLeaderIcon);
            leaderIcon.Size = new Vector2(GroupRideLeaderIconSize, GroupRideLeaderIconSize);
        }
        
        public override void SetColor(Color color)
        {
            // Only the foreground is tinted. The view itself keeps the black set in Initialize,
            // and the badge keeps its own colors.
            foreground.Color = color;
        }
        
        /// <summary>
        /// The view reports the 39×45 outer size. The smaller foreground is centred within it.
        /// </summary>
        protected override Vector2 GetSize() => new Vector2(BackgroundPinWidth, BackgroundPinHeight);

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            foreground.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            // The badge is anchored at x = 1, y = 0 with no offset.
            leaderIconBackground.Layout(1, 0, 1, 0, 0, 0, 0, 0);
            leaderIcon.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
        }
    }
}
