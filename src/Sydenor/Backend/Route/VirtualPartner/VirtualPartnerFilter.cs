/*
 * Describes how virtual partners are filtered and sorted, and turns the chosen sort into query
 * values.
 */
using System;

namespace Sydenor.Backend.Route.VirtualPartner
{
    public class VirtualPartnerFilter
    {
        public string UserName { get; set; }
        public bool? SortUserName { get; set; }
        public bool? SortDuration { get; set; }

        #region Internal
        /// <summary>
        /// Only one order is returned: a user-name sort wins over a duration sort, and setting
        /// neither gives null. True means ascending.
        /// </summary>
        internal Tuple<string, string> GetOrder()
        {
            if (SortUserName.HasValue)
                return Tuple.Create("username", GetOrderDir(SortUserName.Value));
            if (SortDuration.HasValue)
                return Tuple.Create("duration", GetOrderDir(SortDuration.Value));
            else
                return null;
        }

        internal string GetOrderDir(bool asc)
        {
            return asc ? "asc" : "desc";
        } 
        #endregion
    }
}
