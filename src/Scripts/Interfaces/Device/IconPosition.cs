/*
 * Places an icon on the left or the right.
 */
using Sydenor.UI.Common;
using PeldaRia.Utils.Units;
using Sydenor.UI.Device.ClassicTrainers;
using UnityEngine.Bindings;

namespace PeldaRia.UI
{
    public enum IconPosition
    {
        Left,
        Right
    }
}
