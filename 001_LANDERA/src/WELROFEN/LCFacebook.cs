/*
 * Wraps the Unity Facebook SDK behind static calls for init, login and logout, friend lists, app
 * requests, feed posts, app events and profile picture URLs. Init makes sure the persistent
 * LCFacebookObject exists, then hands OnInit and OnHideUnity to FB.Init. Init, login and logout
 * each keep a single pending callback in a static field, so a second call before the first
 * completes replaces the earlier callback. Friend data is cached in two static lists that
 * GetAllFriendList refills and other screens read.
 */
using UnityEngine;
using Procurios.Public;
using System.Collections;
using System.Collections.Generic;

namespace WELROFEN {

/// <summary>
/// Static wrapper over the Facebook SDK; every public entry point returns early or yields false
/// when PELNOLIOCustom.IsChinaOpenMarket() is true.
/// </summary>
public class LCFacebook {

	//==============================
	//  Variables
	//==============================

	public const string FACEBOOK_KEY_ID		= "id";
	public const string FACEBOOK_KEY_NAME	= "name";
	public const string FACEBOOK_KEY_USERNAME	= "username";
	public const string FACEBOOK_KEY_GENDER	= "gender";

	/// <summary>
	/// Cached record of the signed-in user that the user* properties read. OnLogout replaces it
	/// with a fresh empty record.
	/// </summary>
	private static LCFacebookUserInfo lcFacebookMyUserInfo = new LCFacebookUserInfo();

	/// <summary>
	/// Defaults for the short GetUserPictureURL overloads. Zero leaves the size out of the URL, and
	/// Default adds no type parameter.
	/// </summary>
	private static int lcFacebookDefaultPictureWidth = 0;
	private static int lcFacebookDefaultPictureHeight = 0;
	private static LCFacebookPictureType lcFacebookDefaultPictureType = LCFacebookPictureType.Default;

	private static LCFacebookSuccessCallback onInitCallback;
	private static LCFacebookReturnCallback onLoginCallback;
	private static LCFacebookSuccessCallback onLogoutCallback;
	/// <summary>
	/// OnHideUnity calls onHideUnityCallbackInThis in preference to this one. The former is cleared
	/// on each scene load by LCFacebookObject, so it suits per-scene handlers.
	/// </summary>
	public static LCFacebookSuccessCallback onHideUnityCallback;
	public static LCFacebookSuccessCallback onHideUnityCallbackInThis;
	


	private static bool islcFacebookInit                = false;

	/// <summary>
	/// Both lists are refilled on each GetAllFriendList call that returns a data field.
	/// </summary>
	private static List<string> idlist                  = new List<string>();
	private static List<LCFacebookUserInfo> userList    = new List<LCFacebookUserInfo>();

	private LCFacebook()
	{
	}


	//==============================
	//  Implementation
	//==============================

	// facebook init
	public static void Init()
	{		
		if(PELNOLIOCustom.IsChinaOpenMarket())
			return;

		Init(null);
	}

	public static void Init(LCFacebookSuccessCallback callback)
	{
		if(PELNOLIOCustom.IsChinaOpenMarket())
			return;

		// Reading instance creates the persistent LCFacebookObject if needed; the local itself is
		// not used.
		LCFacebookObject postprocessing = LCFacebookObject.instance;

		FB.Init( OnInit, OnHideUnity );
		onInitCallback  = callback;
	}

	// facebook login
	public static void Login()
	{
		if(PELNOLIOCustom.IsChinaOpenMarket())
			return;

		// The parameterless login also asks for publish_actions, whereas the callback overload
		// below does not.
		Login("user_friends,publish_actions,public_profile");
	}

	public static void Login(LCFacebookReturnCallback callback)
	{
		if(PELNOLIOCustom.IsChinaOpenMarket())
			return;

		Login("user_friends,public_profile", callback);
	}

	public static void Login(string requestPermissions)
	{
		if(PELNOLIOCustom.IsChinaOpenMarket())
			return;

		Login(requestPermissions, null);
	}

	public static void Login(string requestPermissions, LCFacebookReturnCallback callback)
	{
		if(PELNOLIOCustom.IsChinaOpenMarket())
			return;

		// Stored before any logout so OnLogin reports to this caller. An open session is ended
		// first, which also clears the cached user info and resets onLogoutCallback to null.
		onLoginCallback = callback;

		if(FB.IsLoggedIn)
		{
			Logout();
		}

		FB.Login(requestPermissions, OnLogin);
	}

	public static bool isLogin
	{
		get
		{
			if(PELNOLIOCustom.IsChinaOpenMarket())
				return false;

			return FB.IsLoggedIn;
		}
	}

	// facebook logout
	public static void Logout()
	{
		if(PELNOLIOCustom.IsChinaOpenMarket())
			return;

		Logout(null);
	}

	public static void Logout(LCFacebookSuccessCallback callback)
	{
		if(PELNOLIOCustom.IsChinaOpenMarket())
			return;

		onLogoutCallback = callback;

		if(FB.IsLoggedIn)
		{
			FB.Logout();
		}

		// Runs even when no session was open, so the logout callback fires with true and the
		// cached user info is reset either way.
		OnLogout();
	}



	// facebook user
	public static string userID
	{
		get
		{
			// Read straight from the SDK, without the market check the other entry points use.
			return FB.UserId;
		}
	}

	public static string userName
	{
		get
		{
			return lcFacebookMyUserInfo.name;
		}
	}

	public static string userFirstName
	{
		get
		{
			return lcFacebookMyUserInfo.firstName;
		}
	}

	public static string userLastName
	{
		get
		{
			return lcFacebookMyUserInfo.lastName;
		}
	}

	public static string userPictureURL
	{
		get
		{
			return lcFacebookMyUserInfo.pictureURL;
		}
	}

	public static string userLinkURL
	{
		get
		{
			return lcFacebookMyUserInfo.linkURL;
		}
	}
	
	private static void GetMyInfo(LCFacebookReturnCallback callback)
	{
	}

	// get my ID list
	public static List<string> IdList
	{
		get
		{
			return idlist;
		}
	}
	public static List<LCFacebookUserInfo> UserList
	{
		get
		{
			return userList;
		}
	}


	// get friend list
	public static void GetAllFriendList(LCFacebookReturnCallbackWithUserList callback)
	{
		if(PELNOLIOCustom.IsChinaOpenMarket())
			return;

		// Requests id, name, picture and link for each friend through Graph API v2.0. The callback
		// gets false on a null result or on JSON that fails to decode.
		FB.API("/v2.0/me/friends/?fields=" 
		       + FACEBOOK_KEY_ID + "," 
		       + FACEBOOK_KEY_NAME + "," 
		       + "picture,link", 
		       Facebook.HttpMethod.GET, delegate(FBResult result){
			
			if(result == null)
			{
				if(callback != null)
				{
					callback(false, result, null);
				}
				return;
			}
			
			Hashtable hash;
			try
			{
				hash = JSON.JsonDecode(result.Text) as Hashtable;	
			}
			catch(System.Exception)
			{
				if(callback != null)
				{
					callback(false, result, null);
				}
				return;
			}
			
			// Only a response with a data field clears and refills the cached lists. Otherwise
			// they keep their old contents and the callback gets true with a new empty list.
			if(hash != null && hash["data"] != null)
			{
				ArrayList _data = hash["data"] as ArrayList;
				idlist.Clear();
				userList.Clear();
				
				for( int i=0; i<_data.Count; i++ )
				{
					LCFacebookUserInfo _userInfo = new LCFacebookUserInfo();
					
					Hashtable _dat = _data[i] as Hashtable;
					LCStringParser.ParseToString(ref _userInfo.id, _dat[FACEBOOK_KEY_ID]);
					LCStringParser.ParseToString(ref _userInfo.name, _dat[FACEBOOK_KEY_NAME]);
					LCStringParser.ParseToString(ref _userInfo.linkURL, _dat["link"]);


					// The picture URL sits under picture.data.url; when any level is missing, the
					// empty default stays.
					if(_dat["picture"]!=null && !string.IsNullOrEmpty(_dat["picture"].ToString()))
					{
						Hashtable _pic = _dat["picture"] as Hashtable;
						if(_pic["data"]!=null && !string.IsNullOrEmpty(_pic["data"].ToString()))
						{
							Hashtable hData = _pic["data"] as Hashtable;
							if(hData["url"]!=null && !string.IsNullOrEmpty(hData["url"].ToString()))
							{
								LCStringParser.ParseToString(ref _userInfo.pictureURL, hData["url"]);
							}
						}
					}
					
					// idlist and userList stay index-aligned, with one entry per friend in
					// response order.
					idlist.Add(_userInfo.id);
					userList.Add(_userInfo);
				}
				
				if(callback != null)
				{
					// Passes the shared static list, which holds the friends from this call.
					callback(true, result, userList);
				}
			}
			else
			{
				if(callback != null)
				{
					callback(true, result, new List<LCFacebookUserInfo>());
				}
			}
		});
	}

	public static void RequestApp( LCFacebookReturnCallbackWithUserList callback, string requestMessage)
	{
		if(PELNOLIOCustom.IsChinaOpenMarket())
			return;

		FB.AppRequest(
			requestMessage,
			null,
			null,null,
			string.Empty,
			string.Empty,
			delegate(FBResult result){
				LogCallback(result);
				if(callback != null)
				{
					// Success means the SDK reported no error; no user list is passed back.
					callback(string.IsNullOrEmpty(result.Error), result, null);
				}
			});
	}


	private static void LogCallback(FBResult response)
	{
		Debug.Log(response.Text);
	}

	// share link
	public static void Post(LCFacebookReturnCallback callback, string toID=null, string link=null, string linkName=null, string linkCaption=null, string linkDescription=null, string picture=null, string mediaSource=null)
	{
		if(PELNOLIOCustom.IsChinaOpenMarket())
			return;

		string defaultLink = "http://link.example/alT"; 

		// Each empty or null argument falls back to a fixed default. Success requires no error
		// plus response text containing "id".
		FB.Feed(
			(!string.IsNullOrEmpty(toID)) 				? toID : string.Empty,
			(!string.IsNullOrEmpty(link)) 				? link : defaultLink,
			(!string.IsNullOrEmpty(linkName)) 			? linkName : "DISCOPANDA",
			(!string.IsNullOrEmpty(linkCaption)) 		? linkCaption : "Rhythmic Line-drawing Puzzle",
			(!string.IsNullOrEmpty(linkDescription))	? linkDescription : "DiscoPanda is AAAAAAAWESOME!!!",
			(!string.IsNullOrEmpty(picture)) 			? picture : string.Empty,
			(!string.IsNullOrEmpty(mediaSource))		? mediaSource : string.Empty,
			"PRIVILIX Entertainment Corp.",
			"http://www.publisher.example/",
			string.Empty,
			null, 
			delegate(FBResult result){
				
				if(string.IsNullOrEmpty(result.Error) && result.Text != null && result.Text.Contains(FACEBOOK_KEY_ID))
				{
					if(callback != null)
					{
						callback(true, result);
					}
				}
				else
				{
					if(callback != null)
					{
						callback(false, result);
					}
				}
			});
	}

	//==============================
	//  Apps Analytics
	//==============================
	public static void Appevent_Purchase(float price, string currency)
	{
		if(PELNOLIOCustom.IsChinaOpenMarket())
			return;
		
		FB.AppEvents.LogPurchase(price, currency, null);
	}
	public static void Appevent_stage(string stageid)
	{
		if(PELNOLIOCustom.IsChinaOpenMarket())
			return;
		
		FB.AppEvents.LogEvent(stageid);
	}
	
	public static void Appevent_activate()
	{
		if(PELNOLIOCustom.IsChinaOpenMarket())
			return;
		
		FB.AppEvents.LogEvent("Activate_App");
	}

	public static void App_test()
	{
		if(PELNOLIOCustom.IsChinaOpenMarket())
			return;
		
		FB.AppEvents.LogEvent("TestTest", 100f, null);
	}


	//==============================
	//  get my / others profile
	//==============================
	
	public static string GetUserPictureURL()
	{
		// These overloads fill in the current user's ID and the stored defaults for whatever the
		// caller leaves out.
		return GetUserPictureURL(userID, lcFacebookDefaultPictureType, lcFacebookDefaultPictureWidth, lcFacebookDefaultPictureHeight);
	}
	
	public static string GetUserPictureURL(int width, int height)
	{
		return GetUserPictureURL(userID, lcFacebookDefaultPictureType, width, height);
	}
	
	public static string GetUserPictureURL(LCFacebookPictureType pictureType)
	{
		return GetUserPictureURL(userID, pictureType, lcFacebookDefaultPictureWidth, lcFacebookDefaultPictureHeight);
	}
	
	public static string GetUserPictureURL(LCFacebookPictureType pictureType, int width, int height)
	{
		return GetUserPictureURL(userID, pictureType, width, height);
	}
	
	public static string GetUserPictureURL(string userID)
	{
		return GetUserPictureURL(userID, lcFacebookDefaultPictureType, lcFacebookDefaultPictureWidth, lcFacebookDefaultPictureHeight);
	}
	
	public static string GetUserPictureURL(string userID, int width, int height)
	{
		return GetUserPictureURL(userID, lcFacebookDefaultPictureType, width, height);
	}
	
	public static string GetUserPictureURL(string userID, LCFacebookPictureType pictureType)
	{
		return GetUserPictureURL(userID, pictureType, lcFacebookDefaultPictureWidth, lcFacebookDefaultPictureHeight);
	}
	
	public static string GetUserPictureURL(string userID, LCFacebookPictureType pictureType, int width, int height)
	{
		// extensionCount makes the first parameter start with ? and later ones with &. For
		// example, type Large, width 66 and height 0 give
		// .../picture?type=large&width=66&access_token=..., while all defaults give only
		// ?access_token=...
		int extensionCount = 0;
		string pictureURL =  "https://graph.facebook.com/" + userID + "/picture";
		
		if(pictureType != LCFacebookPictureType.Default)
		{
			pictureURL += (extensionCount ++ > 0 ? "&" : "?") + "type=" + pictureType.ParseToString();
		}
		if(width > 0)
		{
			pictureURL += (extensionCount ++ > 0 ? "&" : "?") + "width=" + width;
		}
		if(height > 0)
		{
			pictureURL += (extensionCount ++ > 0 ? "&" : "?") + "height=" + height;
		}
		
		pictureURL += (extensionCount ++ > 0 ? "&" : "?") + "access_token=" + FB.AccessToken;
		
		return pictureURL;
	}
	
	public static void SetDefaultPictureWidth(int width)
	{
		// Negative sizes clamp to zero, which drops the parameter from the URL.
		lcFacebookDefaultPictureWidth = Mathf.Max(0, width);
	}
	
	public static void SetDefaultPictureHeight(int height)
	{
		lcFacebookDefaultPictureHeight = Mathf.Max(0, height);
	}
	
	public static void SetDefaultPictureType(LCFacebookPictureType pictureType)
	{
		lcFacebookDefaultPictureType = pictureType;
	}


	//==============================
	//  Response callback
	//==============================
	private static void OnInit()
	{
		// Marks the SDK ready and reports success to the init callback.
		islcFacebookInit = true;

		if(onInitCallback != null)
		{
			onInitCallback(true);
		}

		if(isLogin)
		{
			GetMyInfo(null);
		}
	}

	private static void OnHideUnity(bool isUnityShown)
	{
		if(onHideUnityCallbackInThis != null)
		{
            onHideUnityCallbackInThis(false);
		}
		else if(onHideUnityCallback != null)
		{
            onHideUnityCallback( false );
		}
	}
	
	private static void OnLogin(FBResult fbResult)
	{
		// A login counts as failed if the SDK reported an error or no session exists afterwards.
		if(fbResult.Error != null || !FB.IsLoggedIn)
		{
			if(onLoginCallback != null)
			{
				onLoginCallback(false, fbResult);
			}
		}
		else
		{
			if(onLoginCallback != null)
			{
				onLoginCallback(true, fbResult);
			}
			GetMyInfo(null);
		}
	}

	private static void OnLogout()
	{
		if(onLogoutCallback != null)
		{
			onLogoutCallback(true);
		}
		
		lcFacebookMyUserInfo = new LCFacebookUserInfo();
	}
}

public static class LCFacebookPictureTypeExtention {

	/// <summary>
	/// Gives the Graph API type value; Default and any other value give null.
	/// </summary>
	public static string ParseToString(this LCFacebookPictureType type)
	{
		switch(type)
		{
		case LCFacebookPictureType.Square:
			return "square";
		case LCFacebookPictureType.Small:
			return "small";
		case LCFacebookPictureType.Normal:
			return "normal";
		case LCFacebookPictureType.Large:
			return "large";
		default:
			return null;
		}
	}

	/// <summary>
	/// Matches against the lowercase names from ParseToString; a string that matches none of them
	/// yields Default.
	/// </summary>
	public static LCFacebookPictureType ParseFromString(string typeString)
	{
		foreach(LCFacebookPictureType pictureType in System.Enum.GetValues(typeof(LCFacebookPictureType)))
		{
			if(ParseToString(pictureType) == typeString)
			{
				return pictureType;
			}
		}

		return LCFacebookPictureType.Default;
	}
}
}
