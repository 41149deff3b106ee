/*
 * Wraps two Android share libraries behind a lazily created singleton that persists across scenes.
 * The constructor loads both Java classes and calls their static Init before any share call can
 * run. Each share method fills in the default link when none is given, then passes all arguments
 * to the matching Java static method. OnDestroy clears the static reference, so the next Shared
 * access builds a new object.
 */
using UnityEngine;

public class NativeShareMethods : MonoBehaviour
{
	AndroidJavaClass _qqNativeLibClass;
	AndroidJavaClass _wechatNativeLibClass;
	
	NativeShareMethods()
	{
		_qqNativeLibClass = new AndroidJavaClass("com.evlerel.SKQUEST.QQLinkLib");
		_qqNativeLibClass.CallStatic("Init");
		
		_wechatNativeLibClass = new AndroidJavaClass("com.evlerel.SKQUEST.WeChatLinkLib");
		_wechatNativeLibClass.CallStatic("Init");
	}
	
	private static NativeShareMethods _shared = null;
	
	public static NativeShareMethods Shared
	{
		get
		{
			if(_shared == null)
			{
				_shared = new GameObject("NativeShareMethods").AddComponent<NativeShareMethods>();
			}
				
			return _shared;
		}
	}
	
	public void Awake()
	{
		DontDestroyOnLoad(this);
	}
	
	public void OnDestroy()
	{
		_shared = null;
	}
	
	public void ShareToQQ(string title, string contents, string imgUrl = null, string linkUrl = null)
	{
		if(string.IsNullOrEmpty(linkUrl))
		{
			linkUrl = GetDefaultLinkURL();
		}
		
		_qqNativeLibClass.CallStatic("ShareToQQ", title, contents, imgUrl, linkUrl);
	}
	
	public void ShareToWeChat(string title, string contents, string imgUrl = null, string linkUrl = null, bool moment = false)
	{
		if(string.IsNullOrEmpty(linkUrl))
		{
			linkUrl = GetDefaultLinkURL();
		}
		
		_wechatNativeLibClass.CallStatic("ShareToWeChat", title, contents, imgUrl, linkUrl, moment);
	}
	
	public string GetDefaultLinkURL()
	{
		return "http://share-link.example/c1N";
	}
}
