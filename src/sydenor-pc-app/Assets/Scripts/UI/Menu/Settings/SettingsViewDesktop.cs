/*
 * Settings view variant whose grid cells measure 225 by 44.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Menu.Settings
{
    public class SettingsViewDesktop : SettingsViewBase
    {
        protected override Vector2 GetGridCellSize()
        {
            return new Vector2(225f, 44f);
        }
    }
}
