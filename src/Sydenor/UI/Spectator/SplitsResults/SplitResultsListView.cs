/*
 * Results list view that installs its data source in Awake, before Initialize applies the
 * scrollbar width and shared scroll style.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI.ListView;

namespace Sydenor.UI.Spectator.SplitsResults
{
    public class SplitResultsListView : UIListView
    {
        protected override void Awake()
        {
            base.Awake();

            DataSource = new SplitResultsListDataSource();
        }

        protected override void Initialize()
        {
            base.Initialize();            

            SetScrollbarThickness(6f);

            ScrollViewFactory.SetStyle(this);
        }
    }
}
