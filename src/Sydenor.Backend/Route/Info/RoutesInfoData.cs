/*
 * Holds route info entries, a mapping from int keys to lists of ints, and a next delete check time
 * set from DateTimeUtils.Now on creation.
 */
using System;
using System.Collections.Generic;
using fastJSON;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Route.Info
{
    public class RoutesInfoData
    {
        public List<RouteInfoData> Routes = new List<RouteInfoData>();
        public Dictionary<int, List<int>> Mapping = new Dictionary<int, List<int>>();
        public DateTime NextDeleteCheck = DateTimeUtils.Now;
    }
}
