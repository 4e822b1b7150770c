/*
 * Hosts an animated loader prefab loaded from Resources and fits it into the view's rectangle. It
 * scales the prefab uniformly and offsets it to center the spare room.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Common.LoadingIndicator
{
    public class LoadingIndicatorView : UIRect
    {
        private const float DefaultWidth = 592.5f;
        private const float DefaultHeight = 279f;

        private Transform prefabInstance;

        protected override void Initialize()
        {
            base.Initialize();

            Object prefab = Resources.Load("AnimatedObjects/Loading Icon/BikeLoaderPrefab");

            prefabInstance = (Object.Instantiate(prefab, transform) as GameObject).transform;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            float widthRatio = Width / DefaultWidth;
            float heightRatio = Height / DefaultHeight;

            // Scales by the smaller ratio. For example, a 200x200 view gives ratios 0.338 and
            // 0.717, so the scale is 0.338 and the prefab moves down by (0.717 - 0.338) / 2 * 279
            // ≈ 53, half the unused height.
            if (widthRatio > heightRatio)
            {
                prefabInstance.localScale = Vector3.one * heightRatio;
                prefabInstance.transform.localPosition = Vector3.right * ((widthRatio - heightRatio) / 2) * DefaultWidth;
            }
            else
            {
                prefabInstance.localScale = Vector3.one * widthRatio;
                prefabInstance.transform.localPosition = Vector3.down * ((heightRatio - widthRatio) / 2) * DefaultHeight;
            }
        }
    }
}
