/*
 * Multi-lap result view for mobile, with a fixed 340 by 160 size.
 */
using UnityEngine;

namespace Sydenor.UI.Activity.MultiLap
{
    public class MultiLapResultViewMobile : MultiLapResultViewBase
    {
        protected override Vector2 ViewSize => new Vector2(340, 160);
    }
}
