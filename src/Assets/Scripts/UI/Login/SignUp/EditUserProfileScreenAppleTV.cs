/*
 * Apple TV profile editing, identical to EditUserProfileScreenDesktop, which it inherits
 * unchanged.
 */
using Sydenor.Backend.User;
using Sydenor.UI.Factories;
using PeldaRia.UI;

using PeldaRia.UI.ToggleBar;
using PeldaRia.UI.Util;
using UnityEngine;

namespace Sydenor.UI.Login.SignUp
{
    public class EditUserProfileScreenAppleTV : EditUserProfileScreenDesktop
    {
    }
}
