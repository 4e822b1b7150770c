using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Sydenor.Backend.Settings;
using Sydenor.Utils;
using PeldaRia.Logging;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.Backend.Login {
/// <summary>
/// Local HTTP listener that serves a single request on a free loopback port and then stops.
/// </summary>
public class LoginHttpServer {
	HttpListener                listener;
	HttpListenerContext         context;

	private static AiUnity.NLog.Core.NLogger log = SydenorLogger.GetLogger();

	public void Start () {
		// setup server's port
		var port = GetRandomUnusedPort();
		// HttpListener prefixes must end with '/', so the trailing slash is required.
		RedirectUri = $"http://localhost:{port}/";

		listener = new HttpListener();
		listener.Prefixes.Add(RedirectUri);
		// disable auth
		listener.AuthenticationSchemes = AuthenticationSchemes.None;
		log.Info("HTTP server listening on " + RedirectUri);
		listener.Start();

		// generate response state
		State = StringUtils.RandomString(8);
	}

	/// <summary>
	/// Set by Start; null until Start has run.
	/// </summary>
	public string State { get; private set; }
	public string RedirectUri { get; private set; }

	/// <summary>
	/// login response is available if login process completed
	/// </summary>
	public LoginResponse Response { get; private set; }

	// waiting for server response
	public async Task WaitForRequestAsync () {
		// Cleared first, so a wait that fails leaves Response null.
		Response = null;

		try {
			// http request done
			context = await listener.GetContextAsync();
		} catch (Exception e) {
			// Disposal, for example after Abort, is rethrown so callers can tell cancellation
			// apart; other errors are only logged.
			if (e is ObjectDisposedException) throw e;
			log.Error(e, "WaitForRequest error");
			return;
		}

		// get name-values from http request
		Response = LoginResponse.FromNameValue(context.Request.QueryString);

		// do sending response job in background
		SendResponseAsync();
	}

	// send response to client
	public async Task SendResponseAsync () {
		HttpListenerResponse response = context.Response;
		string              responseString = GetResponseString();
		byte[]              buffer = Encoding.UTF8.GetBytes(responseString);
		// The content length must be set before anything is written to the output stream.
		response.ContentLength64 = buffer.Length;
		Stream responseOutput  = response.OutputStream;

		try {
			// send response to client
			await responseOutput.WriteAsync(buffer, 0, buffer.Length);
			// client has gotten response, abort
			responseOutput.Close();
			// stop server
			if (listener.IsListening) {
				// Only one response is served; another login needs a new Start.
				listener.Stop();
			}
			log.Info("HTTP server stopped.");
		} catch (Exception e) {
			// Disposed errors come from the listener being closed concurrently and are not logged.
			if (!(e is ObjectDisposedException)) {
				log.Error(e, "SendResponse error");
			}
		}
	}

	public void Abort () {
		if (listener != null) {
			try {
				listener.Abort();
			} catch (Exception e) {
				log.Error(e, "Abort error");
			}
		}
	}

	private static string GetResponseString () {
		// The page template is loaded from the LoginHttpServerPage resource on every response.
		var template = Resources.Load<TextAsset>("LoginHttpServerPage").text;
		var values = new Dictionary<string, object> {
			["REFRESH_URL"] = AppConfig.MyWeb,
			["CONTENT"] = I18n.Backend.Get("loginResponse"),
		};
		return StringTemplate.Render(template, values);
	}

	/// <summary>
	/// find free tcp port
	/// </summary>
	/// <returns></returns>
	private static int GetRandomUnusedPort () {
		// Binding to port 0 makes the OS assign a free port, which is read back and then released.
		var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		var port = ((IPEndPoint) listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}
}
}
