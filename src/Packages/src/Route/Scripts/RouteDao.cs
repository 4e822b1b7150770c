/*
 * Stores one user's routes. Route summaries go in the inherited category list, and each route's
 * detail, virtual partners and the recommended list are kept as JSON under keys scoped to the user
 * id and the "routes" type. Deleting summaries also deletes their detail and virtual-partner
 * entries, so the two stores stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Category;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Recommendation;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Route
{
    public class RouteDao : CategoryItemsDao<RouteInfoData>
    {
        public const string Type = "routes";

        private readonly int userId;
        /// <summary>
        /// A single static list shared by every RouteDao. LoadRecommended returns it when nothing
        /// is stored.
        /// </summary>
        private static readonly List<RouteRecommendationData> EmptyRecommendationList = new List<RouteRecommendationData>();

        public RouteDao(int userId, IStorageManager storage = null) : base(userId, Type, storage)
        {
            this.userId = userId;
        }

        public RouteDetailData LoadRouteDetail(int routeId)
        {
            return storage.LoadJson<RouteDetailData>(GetRouteDetailKey(routeId));
        }

        /// <summary>
        /// The detail is stored under the routeId argument, not route.Id. The summary goes into the
        /// category list through AddOrUpdate.
        /// </summary>
        public void AddOrUpdateDetail(int routeId, RouteDetailData route)
        {
            if (route == null)
            {
                throw new ArgumentNullException(nameof(route));
            }

            AddOrUpdate(route.RouteInfo);
            storage.SaveJson(GetRouteDetailKey(routeId), route);
        }

        public override void RemoveAll()
        {
            base.RemoveAll();
            // A null filter wipes every summary, together with its detail and virtual-partner
            // entries, before the recommended entry is removed.
            Delete(null);
            storage.Delete(GetRecommendedKey());
        }

        /// <summary>
        /// Works on the loaded id-to-info map. It deletes detail files for the matched ids, removes
        /// those ids from the map and returns the result of saving the reduced map.
        /// </summary>
        public override int Delete(Func<RouteInfoData, bool> filter = null)
        {
            Dictionary<int, RouteInfoData> list = LoadInternal();

            if (filter == null)
            {
                DeleteDetail(list.Keys.ToList());
                list.Clear();
            }
            else
            {
                List<Int32> deletedIds = list.Values.Where(filter).Select(d => d.Id).ToList();
                DeleteDetail(deletedIds);

                foreach (Int32 id in deletedIds)
                {
                    list.Remove(id);
                }
            }

            return SaveInternal(list);
        }

        public void DeleteDetail(List<Int32> routeIds)
        {
            // A null or empty list does nothing, so base.Delete isn't called with a filter that
            // matches nothing.
            if (routeIds == null || !routeIds.Any())
            {
                return;
            }

            base.Delete(x => routeIds.Contains(x.Id));

            foreach (Int32 routeId in routeIds)
            {
                DeleteRouteDetailFile(routeId);
            }
        }

        public List<VirtualPartnerData> LoadVirtualPartners(int routeId)
        {
            return storage.LoadJson<List<VirtualPartnerData>>(GetRouteVirtualPartnerKey(routeId));
        }

        public void SaveVirtualPartners(int routeId, IList<VirtualPartnerData> vps)
        {
            // An empty list is stored as null, so it's saved the same way as no partners.
            if (vps != null && vps.Count <= 0)
            {
                vps = null;
            }
            storage.SaveJson(GetRouteVirtualPartnerKey(routeId), vps);
        }

        public void SaveRecommended(IReadOnlyList<RouteRecommendationData> recommended)
        {
            if (recommended == null)
            {
                throw new ArgumentNullException(nameof(recommended));
            }

            storage.SaveJson(GetRecommendedKey(), recommended);
        }

        public List<RouteRecommendationData> LoadRecommended()
        {
            return storage.LoadJson<List<RouteRecommendationData>>(GetRecommendedKey()) ?? EmptyRecommendationList;
        }

        private void DeleteRouteDetailFile(int routeId)
        {
            storage.Delete(GetRouteDetailKey(routeId));
            storage.Delete(GetRouteVirtualPartnerKey(routeId));
        }

        /// <summary>
        /// The key is the route id itself. The virtual-partner key adds "_vp" to it, and both sit
        /// under the same user and type.
        /// </summary>
        public string GetRouteDetailKey(int routeId)
        {
            return StorageManager.CreateUserKey(userId, Type, string.Format("{0}", routeId));
        }

        public string GetRouteVirtualPartnerKey(int routeId)
        {
            return StorageManager.CreateUserKey(userId, Type, string.Format("{0}_vp", routeId));
        }

        public string GetRecommendedKey()
        {
            return StorageManager.CreateUserKey(userId, Type, "recommended");
        }
    }
}
