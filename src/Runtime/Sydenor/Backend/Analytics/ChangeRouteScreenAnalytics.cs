/*
 * Gathers analytics for the change-route screen. Click methods pass a fixed counter name to the
 * inherited ClickCounter, and value methods pass a fixed key to AddOrOverwrite. The overrides
 * supply the screen name and the inherited recordItems dictionary.
 */
using System;
using System.Collections.Generic;
using Sydenor.UI.ChangeRoute.Routes;

namespace Sydenor.Backend.Analytics
{
    public class ChangeRouteScreenAnalytics: ScreenAnalytics
    {
        protected override Dictionary<string, Object> GetParameters()
        {
            return this.recordItems;
        }

        /// <summary>
        /// Records a click under CategoryClick and also stores the chosen category id under the
        /// separate key Category.
        /// </summary>
        public void Category(int categoryId)
        {
            this.ClickCounter("CategoryClick");
            this.AddOrOverwrite("Category", categoryId);
        }

        public void ClearRoutes()
        {
            this.ClickCounter("ClearRoutes");
        }

        public void OrderClick()
        {
            this.ClickCounter("OrderClick");
        }

        public void OrderType(RouteOrderType orderType)
        {
            this.AddOrOverwrite("OrderType", orderType);
        }

        public void SearchRoutesClick()
        {
            this.ClickCounter("SearchRoutesClick");
        }

        protected override string GetScreenName()
        {
            return "ChangeRouteScreen";
        }

       
    }
}
