/*
 * Hosts the activity list. Awake attaches an ActivitiesListViewController to the same object,
 * Initialize styles the scroll bar, and Start makes that controller the data source. The
 * controller raises the two Action properties after a full reload and after a single row is
 * refreshed.
 */
using System;
using Sydenor.Backend.Activity;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using System.Collections.Generic;

namespace Sydenor.UI.Menu.Activity
{
    public class ActivitiesListView : UIListView
    {
        private ActivitiesListViewController controller;
        public Action<IList<ActivityData>> ActivitiesUpdated { get; set; }
        public Action<ActivityData> ActivityUpdated { get; set; }

        protected override void Awake()
        {
            base.Awake();

            controller = this.AddComponent<ActivitiesListViewController>();
        }
        protected override void Initialize()
        {
            base.Initialize();

            this.SetScrollbarThickness(6f);
            ScrollViewFactory.SetStyle(this);
        }
        protected override void Start()
        {
            base.Start();

            DataSource = controller;
        }
    }
}
