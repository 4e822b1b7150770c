/*
 * Narrower variant of the import-state card (width 214 instead of 447). It centres and shrinks the
 * title and info text, makes the icon circle smaller, hides the state label and re-positions
 * children after the base layout, so its positions override the base ones.
 */
using Sydenor.Backend.Activity;
using Sydenor.UI.Common;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.UI.Activity
{
    public class ActivityImportStateViewCompact : ActivityImportStateView
    {
        protected override int ViewWidth => 214;

        protected override void Initialize()
        {
            base.Initialize();

            this.titleLabel.Height = 16;
            this.titleLabel.Alignment = TextAnchor.MiddleCenter;
            this.titleLabel.FontSize = 16;

            this.infoTextLabel.Height = 14;
            this.infoTextLabel.Alignment = TextAnchor.MiddleCenter;
            this.infoTextLabel.FontSize = 14;

            this.importStateImageBackground.Size = new Vector2(42, 42);
            this.importStateImageBackground.SetCornerRadius(21);

            this.stateLabel.Active = false;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The labels take the full card width before centring, so their centred text spans the
            // whole narrow card.
            this.titleLabel.Width = this.Width;
            this.titleLabel.Layout(0.5f, 0.0f, 0.5f, 0.0f, 0, 69, 0, 0);
            this.infoTextLabel.Width = this.Width;
            this.infoTextLabel.Layout(0.5f, 0.0f, 0.5f, 0.0f, 0, 89, 0, 0);
            this.importStateImageBackground.Layout(0.5f, 0.0f, 0.5f, 0.0f, 0, 15, 0, 0);
            this.ActionButton.Layout(0.5f, 1.0f, 0.5f, 1.0f, 0, 0, 0, 16);
        }
    }
}
