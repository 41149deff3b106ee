// Stand-in for the Facebook SDK (FB, FBResult, Facebook.HttpMethod): never logged in here. Init
// completes; login, Graph API calls, feeds and app requests answer with an error; app events are
// recorded. Answers come on a later frame.
using System;
using System.Collections.Generic;

namespace Facebook
{
	public enum HttpMethod
	{
		GET,
		POST,
		DELETE
	}
}

public class FBResult
{
	public readonly string Text;
	public readonly string Error;

	public FBResult(string text, string error)
	{
		Text = text;
		Error = error;
	}
}

public static class FB
{
	public static bool IsLoggedIn
	{
		get { return false; }
	}

	public static string UserId
	{
		get { return string.Empty; }
	}

	public static string AccessToken
	{
		get { return string.Empty; }
	}

	/// <summary>
	/// onHideUnity is never called here; the real SDK calls it when its own dialogs cover or
	/// uncover the game.
	/// </summary>
	public static void Init(Action onInitComplete, Action<bool> onHideUnity)
	{
		SdkCalls.Record("FB.Init()");
		SdkCalls.Answer(onInitComplete);
	}

	public static void Login(string scope, Action<FBResult> callback)
	{
		SdkCalls.Record("FB.Login(" + scope + ")");
		AnswerError(callback);
	}

	public static void Logout()
	{
		SdkCalls.Record("FB.Logout()");
	}

	public static void API(string query, Facebook.HttpMethod method, Action<FBResult> callback)
	{
		SdkCalls.Record("FB.API(" + query + ", " + method + ")");
		AnswerError(callback);
	}

	public static void AppRequest(string message, string[] to, string[] filters, string[] excludeIds, string data, string title, Action<FBResult> callback)
	{
		SdkCalls.Record("FB.AppRequest(" + message + ")");
		AnswerError(callback);
	}

	public static void Feed(string toId, string link, string linkName, string linkCaption, string linkDescription, string picture, string mediaSource, string actionName, string actionLink, string reference, object properties, Action<FBResult> callback)
	{
		SdkCalls.Record("FB.Feed(" + link + ")");
		AnswerError(callback);
	}

	static void AnswerError(Action<FBResult> callback)
	{
		if (callback != null)
			SdkCalls.Answer(delegate() { callback(new FBResult(string.Empty, "Facebook is not available on this machine")); });
	}

	public static class AppEvents
	{
		/// <summary>
		/// The parameters dictionary is dropped, even from the record, where the real SDK sends it
		/// with the event.
		/// </summary>
		public static void LogEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
		{
			SdkCalls.Record("FB.AppEvents.LogEvent(" + logEvent + (valueToSum.HasValue ? ", " + valueToSum.Value : string.Empty) + ")");
		}

		public static void LogPurchase(float amount, string currency, Dictionary<string, object> parameters)
		{
			SdkCalls.Record("FB.AppEvents.LogPurchase(" + amount + ", " + currency + ")");
		}
	}
}
