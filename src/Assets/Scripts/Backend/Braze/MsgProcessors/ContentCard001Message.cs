/*
 * An empty class with no fields or methods.
 */
using JetBrains.Annotations;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.Assets.Scripts.Backend.Braze.MsgProcessors
{
    public class ContentCard001Message
    {
    }
}
