/*
 * Base for the magnet views. It builds a black, rounded overlay with a localized
 * leader-disconnected message, starts it hidden, and sizes the overlay and its label to the view
 * on every layout. Subclasses supply UpdateMainRider and raise the overlay above their own
 * children after creating them.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Magnet
{
    public abstract class MagnetViewBase: UIView
    {
        protected UIView leaderDisconnectedOverlay;
        private UILabel leaderDisconnectedLabel;
        
        public abstract void UpdateMainRider(double gapSeconds, double savings);

        protected override void Initialize()
        {
            base.Initialize();

            leaderDisconnectedOverlay = UIRect.Create<UIView>(transform);
            leaderDisconnectedOverlay.SetCornerRadius(16f);
            leaderDisconnectedOverlay.BackgroundColor = Colors.Black;
            
            leaderDisconnectedLabel = LabelFactory.Create(leaderDisconnectedOverlay.transform, 19, Fonts.WorkSansBold);
            leaderDisconnectedLabel.Color = Colors.White;
            leaderDisconnectedLabel.Alignment = TextAnchor.MiddleCenter;
            leaderDisconnectedLabel.Text = I18n.Training.Get("groupRideLeaderDisconnectedText");
            
            leaderDisconnectedOverlay.Active = false;
        }

        /// <summary>
        /// Subclasses can override this to hide their own content while the overlay shows, as long
        /// as they still call the base.
        /// </summary>
        public virtual void ShowLeaderDisconnectedOverlay(bool show)
        {
            leaderDisconnectedOverlay.Active = show;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            leaderDisconnectedOverlay.Size = Size;
            
            leaderDisconnectedLabel.Size = Size;
        }
    }
}
