/*
 * Lets the mouse drag a tagged pin along the altitude chart. A left press raycasts the UI and
 * takes the first hit tagged Dragable. While the button is held, the mouse x becomes a route
 * distance, the pin sits on the profile at that distance, the distance label is refreshed and the
 * controller is notified. Release ends the drag. Nothing runs without a chart or once the main
 * rider has finished.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.EventSystems;

using Sydenor.Backend.Training;
using Sydenor.UI.Training;

namespace Sydenor.UI.Training.AltitudeChart
{
    public class MainRiderPositionDragger : MonoBehaviour
    {
        private bool isDragging;
        private RectTransform draggedPin;
        public const string DragableTag = "Dragable";

        public TrainingAltitudeChartView AltitudeChart { get; set; }

        private void Update()
        {
            if (AltitudeChart == null) return;
            if (AltitudeChart.MainRiderAtFinish) return;
            
            if (Input.GetMouseButtonDown(0))
            {
                Transform objectUnderMouse = GetObjectUnderMouse();
                if (objectUnderMouse != null)
                {
                    draggedPin = objectUnderMouse.GetComponent<RectTransform>();
                }
                isDragging = draggedPin != null;

                // The chart is told about drag state on every press, including presses that hit no
                // pin.
                AltitudeChart.MainRiderDragging = isDragging;
            }

            if (isDragging)
            {
                float mousePosX = Input.mousePosition.x;
                // Clamps the pointer to 0 through Screen.width so the distance stays on the route.
                if (mousePosX < 0) mousePosX = 0;
                if (mousePosX > Screen.width) mousePosX = Screen.width;
                
                // Screen pixels are converted to chart units: on a 1600 pixel screen with an 800
                // wide chart, mouse x 400 gives 200.
                double distance = AltitudeChart.PositionToDistance(mousePosX * AltitudeChart.Width/Screen.width);
                float height = AltitudeChart.NormalizedAltitudeFast(distance);
                // Example: chart height 100, normalized altitude 0.6 and pin height 45 give
                // 60-100+45=5.
                double chartHeight = AltitudeChart.Height * height - AltitudeChart.Height + draggedPin.sizeDelta.y;
                // Subtracting half the pin width centres the pin on the pointer.
                draggedPin.transform.localPosition = new Vector3(mousePosX * AltitudeChart.Width/Screen.width - draggedPin.sizeDelta.x / 2, (float) chartHeight, 0);
                
                // Needs a MainRiderPinWithDistanceInfoView on this same GameObject; climb defaults
                // to double.MinValue and so keeps its label.
                GetComponent<MainRiderPinWithDistanceInfoView>().UpdateValues(distance);

                TrainingAltitudeChartController controller = AltitudeChart.Controller as TrainingAltitudeChartController;
                if (controller != null)
                {
                    controller.MainRiderPositionChangedAction?.Invoke(distance);
                }
            }

            // Release matters only while a pin is held.
            if (Input.GetMouseButtonUp(0) && draggedPin != null)
            {
                isDragging = false;

                AltitudeChart.MainRiderDragging = false;
                draggedPin = null;
            }
        }

        /// <summary>
        /// Reused across clicks so each press does not allocate a new list.
        /// </summary>
        private readonly List<RaycastResult> raycastResults = new List<RaycastResult>();
        
        private Transform GetObjectUnderMouse()
        {
            PointerEventData mousePos = new PointerEventData(EventSystem.current) {position = Input.mousePosition};

            EventSystem.current.RaycastAll(mousePos, raycastResults);
            if (raycastResults.Count <= 0)
            {
                return null;
            }

            // With no tagged hit, FirstOrDefault returns a default RaycastResult whose gameObject
            // is null, which the next check catches.
            GameObject dragable = raycastResults.FirstOrDefault(rr => rr.gameObject.CompareTag(DragableTag)).gameObject;
            if (dragable == null)
            {
                return null;
            }

            return dragable.transform;
        }
    }
}
