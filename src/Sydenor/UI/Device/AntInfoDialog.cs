using Sydenor.UI.Dialog;
using UnityEngine;

namespace Sydenor.UI.Device
{
    /// <summary>
    /// Dialog shown if user is using ANT+ power but without be bike connected. Asks to insert an ANT+ stick
    /// </summary>
    public class AntInfoDialog : InfoDialog
    {
        /// <summary>
        /// Gets the text describing ant rules
        /// </summary>
        protected override string GetDescriptionText()
        {
            // Only Android is told about built-in ANT+. Every other platform gets the USB stick
            // instructions.
            if (Application.platform == RuntimePlatform.Android)
            {
                return "Build-in ANT+ or external ANT+ stick can be used. Make sure ANT+ drivers are installed.";
            }
            else
            {
                return "Insert ANT+ USB stick to the USB. Make sure any other app is not using the ANT+ stick at the same time.";
            }
        }

        /// <summary>
        /// Gets the title text
        /// </summary>
        protected override string GetTitleText()
        {
            // The title is a fixed literal and does not come from Settings or I18n.
            return "ANT+";
        }
    }
}
