/*
 * A per-screen controller base that finds the UIScreen on its own object and the nearest
 * ScreensController above it, including inactive ones. It offers empty virtual hooks for appearing
 * (pushed or revealed), focus changes and closing.
 */
namespace PeldaRia.UI.Controller
{
    public class ScreenController: ViewController
    {
        public T GetScreen<T>() where T: UIScreen
        {
            return GetComponent<T>();
        }

        public ScreensController ScreensController
        {
            get {
                ScreensController[] arr = GetComponentsInParent<ScreensController>(true);
                return (arr == null || arr.Length == 0) ? null : arr[0];
            }
        }

        public virtual void OnAppear(bool pushed)
        {
        }
        
        public virtual void OnFocus(bool focused)
        {
        }

        public virtual void OnClose()
        {
        }
    }
}
