/*
 * Exposes CanvasScaler's protected Handle so scaling can be re-applied on demand.
 */
using UnityEngine.UI;

namespace Sydenor.UI.Common
{
    public class MyCanvasScaler : CanvasScaler
    {
        public void ForceUpdate()
        {
            Handle();
        }
    }
}
