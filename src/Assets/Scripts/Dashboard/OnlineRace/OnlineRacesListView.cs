/*
 * Styles the scrollable online-race list and attaches its OnlineRacesListViewController in Awake,
 * so the controller exists before other components' Start runs.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ListView;

namespace Sydenor.UI.Dashboard.OnlineRace
{
    public class OnlineRacesListView : UIListView
    {
        public OnlineRacesListViewController Controller { get; private set; }
        
        protected override void Awake()
        {
            base.Awake();
            // The controller's own Awake looks this view up with GetComponent, so both must live
            // on the same GameObject.
            Controller = gameObject.AddComponent<OnlineRacesListViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            SetScrollbarThickness(6);

            ScrollViewFactory.SetStyle(this);
        }
    }
}
