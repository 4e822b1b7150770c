/*
 * A menu button that keeps an on/off state and shows it with a blue background when on and a white
 * one when off.
 */
namespace Sydenor.UI.Menu
{
    public class MenuToggleButtonView : MenuButtonView
    {
        private bool isOn;

        public bool IsOn
        {
            get => isOn;
            set
            {
                isOn = value;
                Button.BackgroundColor = isOn ? Colors.Blue : Colors.White;
            }
        }
    }
}
