/*
 * Small HTTP helpers: building query strings with values escaped through
 * UnityWebRequest.EscapeURL, adding Accept headers, clearing a request message's sent state by
 * reflection, and building endpoint URIs.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using Sydenor.Backend.Utils;
using UnityEngine.Networking;

namespace Sydenor.Backend.Http
{
    public static class HttpUtils
    {
        public static string ToQueryString(NameValueCollection nvc)
        {
	        // Keys are not escaped. A null value gives "key=" because UrlEncode returns null. An
	        // empty collection gives an empty string.
	        return string.Join("&",
		                       nvc.AllKeys.Select(a => a + "=" + UrlEncode(nvc[a])));
        }
        
        public static string ToQueryString(System.Collections.Generic.IDictionary<string, string> dict)
        {
	        var parameters = string.Join("&",
	                                     dict.Select(a => a.Key + "=" + UrlEncode(a.Value)));

	        return parameters;
        }

        public static string UrlEncode(string str)
        {
	        return str == null ? null : UnityWebRequest.EscapeURL(str);
        }

        /// <summary>
        /// Adds to any Accept values already present instead of replacing them.
        /// </summary>
        public static void AddRequestMessageHeaderAccept(HttpRequestMessage request, string mediaType)
        {
	        request.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(mediaType));
        }

        public static void AddRequestMessageHeaderAcceptJson(this HttpRequestMessage request)
        {
	        AddRequestMessageHeaderAccept(request, "application/json");
        }
        
        public static void ResetRequestMessage(HttpRequestMessage request)
        {
	        // An HttpRequestMessage can only be sent once. This clears the private sent flag so
	        // the same message can be sent again, checking which field this runtime's
	        // implementation has.
	        bool mono = typeof(HttpRequestMessage).GetField("is_used", BindingFlags.Instance | BindingFlags.NonPublic) != null;
	        ReflectionUtils.SetField(request, mono ? "is_used" : "_sendStatus", mono ? (object) false : 0); // .NET keeps the sent state in _sendStatus
        }
        
        public static Uri CreateEndpointUri(Uri root, string endpointPath)
        {   
	        // The root's path is replaced, not extended; scheme, host, port and query come from
	        // root.
	        return new UriBuilder(root) {Path = endpointPath}.Uri;
        }
    }
}
