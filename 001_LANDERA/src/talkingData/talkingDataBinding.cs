namespace talkingData
{
	using UnityEngine;

	using System.Runtime.InteropServices;

	public class talkingDataBinding : MonoBehaviour
	{
		static bool inited = false;

#if UNITY_IPHONE && !UNITY_EDITOR
        [DllImport("__Internal")]
        internal static extern void _talkDataInit();
        [DllImport("__Internal")]
        internal static extern void _talkDataRegister(string userid);
        [DllImport("__Internal")]
        internal static extern void _talkDataOnLogin(string userid);
        [DllImport("__Internal")]
        internal static extern void _talkDataOnCreateRole(string userid);
        [DllImport("__Internal")]
        internal static extern void _talkDataOnPay(string userID,string orderid,int amount,string currency, string paytype);
#endif

        static bool gischina = false;
        public static void init(bool ischina)
        {
        }
        public static void register(string userid)
        {
        }
        public static void login(string userid)
        {
        }
        public static void createrole(string userid)
        {
        }
        public static void pay(string userID,string orderid,float price,string currency, string paytype)
        {
        }
    }
}
