/*
 * Runs an optional HTTP endpoint that answers one path with text from the static OnResponse
 * callback. Start listens on every host name at the configured web port, but only when that port
 * is positive. Each request reaches ListenerCallback, which hands the response to the first
 * handler whose regex matches the path, or to Handle404. Both paths call BeginGetContext again, so
 * requests are taken one at a time in a chain until OnDestroy closes the listener.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

using UnityEngine;

public class HttpServer:MonoBehaviour {
	public delegate string ResponseMessage();

	private delegate void RequestHandler( Match match, HttpListenerResponse response );

	public static ResponseMessage OnResponse;

	private HttpListener _listener;
	private readonly Dictionary<Regex, RequestHandler> _requestHandlers = new Dictionary<Regex, RequestHandler>();

	private void Awake() {
		// The anchors make the match exact, so "/cq_state/x" or "/a/cq_state" falls through to the
		// 404 handler.
		_requestHandlers[new Regex( "^/cq_state$" )] = HandleState;
	}

	private void Start() {
		// With a port of zero or less, _listener stays null, no request is ever accepted, and
		// OnDestroy has nothing to close.
		if ( LANDERA.Multi.ServerSetting.WebServerPort > 0 ) {
			_listener = new HttpListener();
			_listener.Prefixes.Add( string.Format( "http://*:{0}/", LANDERA.Multi.ServerSetting.WebServerPort ) );
			_listener.Start();
			_listener.BeginGetContext( ListenerCallback, _listener );
		}
	}

	private void OnDestroy() {
		if ( _listener != null ) {
			_listener.Close();
		}
	}

	/// <summary>
	/// Runs inside the listener callback, so OnResponse is invoked on that thread and not from a
	/// Unity update; without a subscriber the reply is an empty body of length zero.
	/// </summary>
	private static void HandleState( Match match, HttpListenerResponse response ) {
		Debug.Log( "HandleState" );
		try {
			string msg = string.Empty;
			if ( OnResponse != null ) {
				msg = OnResponse();
			}
			byte[] data = Encoding.UTF8.GetBytes( msg );
			response.ContentLength64 = data.Length;
			response.OutputStream.Write( data, 0, data.Length );
		} catch {
		} finally {
			// always close the stream
			response.OutputStream.Close();
		}
	}

	private void ListenerCallback( IAsyncResult result ) {
		Debug.Log( "ListenerCallback" );
		HttpListener listener = (HttpListener)result.AsyncState;
		// Call EndGetContext to complete the asynchronous operation.
		HttpListenerContext context = listener.EndGetContext( result );
		HttpListenerRequest request = context.Request;
		// Obtain a response object.
		HttpListenerResponse response = context.Response;

		foreach ( Regex regex in _requestHandlers.Keys ) {
			Match match = regex.Match( request.Url.AbsolutePath );

			if ( match.Success ) {
				_requestHandlers[regex]( match, response );
				// Re-arming here is what keeps the server accepting; without it, later requests
				// would never be picked up.
				_listener.BeginGetContext( ListenerCallback, _listener );
				return;
			}
		}

		Handle404( response );
	}

	private void Handle404( HttpListenerResponse response ) {
		try {
			Debug.Log( "Handle404" );
			response.StatusCode = (int)HttpStatusCode.NotFound; // 404
			byte[] data = Encoding.UTF8.GetBytes( "404 not found" );
			response.OutputStream.Write( data, 0, data.Length );
		} catch {
		} finally {
			response.Close();
			// Sits in finally so the next request is accepted even if writing the 404 body throws.
			_listener.BeginGetContext( ListenerCallback, _listener );
		}
	}
}
