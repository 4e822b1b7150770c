/*
 * Icon button with a hover highlight: pointer enter sets a translucent white background and
 * pointer exit clears it.
 */
using PeldaRia.UI;
using UnityEngine.EventSystems;

namespace Sydenor.UI.Workout.Common
{
    public class UIIconButton: UIButton
    {
        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            BackgroundColor = Sydenor.UI.Colors.Workouts.White24;
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            BackgroundColor = Colors.Clear;
        }
    }
}
