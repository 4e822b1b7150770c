/*
 * Mobile variant of the training menu with a fixed scale of 1. It adds a lap button at the start
 * of the bottom row that closes the menu and then runs the controller's LapAction.
 */
using Sydenor.UI.Factories;
using Sydenor.UI.Menu;
using PeldaRia;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Menu
{
    public class MenuScreenMobile: MenuScreen
    {
        public override float ScreenScale => 1.0f;

        public MenuButtonView LapButton { get; private set; }

        private const string iconLap = "menu-lap";

        protected override void Initialize()
        {
            base.Initialize();

            LapButton = UIRect.Create<MenuButtonView>(bottomRow.transform);
            LapButton.SetButtonLabel(I18n.Other.Get("menuLap"));
            LapButton.SetButtonIcon(Resources.Load<Sprite>(string.Format(iconsPathFormat, iconLap)));
            LapButton.ButtonClickAction = () =>
            {
                Close();
                Controller.LapAction?.Invoke();
            };
            
            LapButton.transform.SetSiblingIndex(0);
        }

        /// <summary>
        /// Destroys the lap button's game object, then lets the base screen finish removing it.
        /// </summary>
        public override void RemoveLapButton()
        {
            Object.Destroy(LapButton.gameObject);
            base.RemoveLapButton();
        }
    }
}
