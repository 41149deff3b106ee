/*
 * Calls native iOS functions, bound through DllImport "__Internal" and so linked into the app
 * binary, to set up sharing and to share a title, text, image URL and link to WeChat or QQ. The
 * moment flag is passed through to the WeChat call. Both share methods treat a return of -1 as the
 * target app not being installed and show an error popup with the matching locale text. Any other
 * return value is ignored.
 */
using UnityEngine;
using System.Runtime.InteropServices;


namespace wechatqq_ios_plugin
{
    public class wechatqq_ios_controller : MonoBehaviour
    {
		[DllImport ("__Internal")]
		public static extern int _wechatqq_wechat_iOS(string title, string content, string imgurl,string link, bool moment);
		[DllImport ("__Internal")]
		public static extern int _wechatqq_qq_iOS(string title, string content, string imgurl,string link);
		[DllImport ("__Internal")]
		public static extern int _wechatqq_init();

		/// <summary>
		/// Only forwards to the native init, and its return value is ignored.
		/// </summary>
		public static void share_wechatqq_init(){
			_wechatqq_init();
		}

		public static void share_wechat_iOS(string title, string content, string imgurl, string link, bool moment){
			int ret = _wechatqq_wechat_iOS(title, content, imgurl,link, moment);
			if (ret == -1) { 
				ServerError.CreateErrorPopup(
					TextLocaleDefinition.GetCurrentLocaleText ("TEXT_SHARE_FAIL_TITLE"),
					TextLocaleDefinition.GetCurrentLocaleText ("TEXT_WECHAT_NOT_INSTALL_DESC"),
					TextLocaleDefinition.GetCurrentLocaleText ("TEXT_BUTTON_CHECK"),
					TextLocaleDefinition.GetCurrentLocaleText ("TEXT_BUTTON_CANCEL"),
					SimpleMessageBoxPopup.Style.ERROR,
					null,null);
				
			}
		}
		public static void share_qq_iOS(string title, string content, string imgurl, string link){
			int ret = _wechatqq_qq_iOS(title, content, imgurl,link);
			if (ret == -1) { 
				ServerError.CreateErrorPopup(
					TextLocaleDefinition.GetCurrentLocaleText ("TEXT_SHARE_FAIL_TITLE"),
					TextLocaleDefinition.GetCurrentLocaleText ("TEXT_QQ_NOT_INSTALL_DESC"),
					TextLocaleDefinition.GetCurrentLocaleText ("TEXT_BUTTON_CHECK"),
					TextLocaleDefinition.GetCurrentLocaleText ("TEXT_BUTTON_CANCEL"),
					SimpleMessageBoxPopup.Style.ERROR,
					null,null);
			}
		}
    }
}
