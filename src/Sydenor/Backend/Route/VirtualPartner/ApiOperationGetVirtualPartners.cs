/*
 * Requests the virtual partners recorded on one route from /route/virtualpartners. It turns the
 * route id, an optional user-name filter, an optional sort and the paging values into query
 * parameters. Responses are parsed into VirtualPartnerData by VirtualPartnerDataFactory.
 */
using System;
using System.Collections.Generic;
using fastJSON;
using JetBrains.Annotations;
using Sydenor.Backend.Api;
using Sydenor.Backend.Http;

namespace Sydenor.Backend.Route.VirtualPartner
{
  public class ApiOperationGetVirtualPartners : ApiOperation<IReadOnlyList<VirtualPartnerData>>
  {
    public ApiOperationGetVirtualPartners(
      int                 routeId, 
      VirtualPartnerFilter filter,
      int                 limit, 
      int                 offset)
      : base(null, null)
    {
      this.routeId = routeId;
      this.filter  = filter;
      this.offset  = offset;
      this.limit   = limit;
    }

    [NotNull]
    protected override string Uri => "/route/virtualpartners";

    private readonly int                 routeId;
    private readonly int                 limit;
    private readonly int                 offset;
    private readonly VirtualPartnerFilter filter;
    
    /// <summary>
    /// The limit and offset parameters are always sent. The filter must not be null, because its
    /// UserName is read directly.
    /// </summary>
    protected override void SetUpParameters([NotNull] IDictionary<string, string> p)
    {
      p["routeid"] = $"{routeId}";
      if (!string.IsNullOrEmpty(filter.UserName))
      {
        p["username"] = filter.UserName;
      }

      // GetOrder returns null when no sort is chosen; the tuple of nulls lets the deconstruction
      // proceed and leaves the order parameters unset.
      var (order, dir) = filter.GetOrder() ?? Tuple.Create<string, string>(null, null);
      if( !string.IsNullOrEmpty(order))
      {
        p["orderby"] = order;
      }
      if( !string.IsNullOrEmpty(order))  
      {
        p["orderdir"] = dir;
      }
      
      p["limit"]  = $"{limit}";
      p["offset"] = $"{offset}";
    }

    protected override IReadOnlyList<VirtualPartnerData> ParseResultArray([NotNull] IList<object> json)
    {
      return VirtualPartnerDataFactory.ParseRouteRecords(json);
    }
    
    /// <summary>
    /// A null response skips the base parsing and passes null straight to the record factory.
    /// </summary>
    protected override IReadOnlyList<VirtualPartnerData> ParseResult(object obj)
    {
      if (obj != null)
      {
        return base.ParseResult(obj);
      }

      return ParseResultArray(null);
    }
  }
}
