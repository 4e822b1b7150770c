/*
 * Settings view variant whose grid cells measure 350 by 44.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Menu.Settings
{
    public class SettingsViewMobile : SettingsViewBase
    {
        protected override Vector2 GetGridCellSize()
        {
            return new Vector2(350f, 44f);
        }
    }
}
