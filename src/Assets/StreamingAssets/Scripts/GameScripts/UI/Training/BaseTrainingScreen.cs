/*
 * Base screen for training. Its Awake asks the subclass for the controller, and its Initialize
 * keeps the screen active, adds a round menu button wired to the controller's ShowMenu, and adds
 * the mouse cursor script. LayoutChildren positions that button.
 */
using Sydenor.Backend;
using Sydenor.Backend.Analytics;
using Sydenor.Backend.Utils;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training
{
    public abstract class BaseTrainingScreen : BaseScreen
    {
        private const string MenuButtonIconPath = "Images/Icons/b-icon-menu";

        protected BaseTrainingScreenController controller;

        protected UIButton menuButton;

        public BaseTrainingScreenController Controller => controller;
        protected abstract BaseTrainingScreenController CreateController();
        
        protected virtual UIButton CreateMenuButton()
        {
            var b = ButtonFactory.CreateBlack(transform, null, Resources.Load<Sprite>(MenuButtonIconPath), ButtonSize.Plain, ButtonStyle.Round);
            b.name = "menuButton";
            // The icon is drawn at half its native size.
            b.Image.Size = b.Image.NativeSize / 2;
            return b;
        }

        protected override void Awake()
        {
            base.Awake();
            controller = CreateController();
        }

        protected override void Initialize()
        {
            base.Initialize();

            KeepActive = true;

            menuButton = CreateMenuButton();
            // Controller is created in Awake, so it must exist before Initialize runs.
            menuButton.OnClick.AddListener(Controller.ShowMenu);

            this.AddComponent<MouseCursorScript>();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            menuButton.Layout(1, 0, 1, 0, 0, 10, 10, 0);
        }
    }
}
