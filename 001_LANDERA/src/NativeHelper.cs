/*
 * Lazily created singleton that bridges to Android Java. Awake gets the current Unity activity and
 * a native helper instance. Toast gives the helper the activity as context and shows the message
 * on the UI thread. CallJavaFunc calls a named method taking one string on the activity.
 */
using UnityEngine;

public class NativeHelper : MonoBehaviour
{
	static NativeHelper _inst;

	public static NativeHelper Inst {
		get {
			if (_inst == null) {
				GameObject go = new GameObject("NativeHelper");
				_inst = go.AddComponent<NativeHelper>();
			}

			return _inst;
		}
	}

	AndroidJavaObject _nativeHelper;
	AndroidJavaObject _activityContext;

	void Awake()
	{
		if (_nativeHelper == null) {
			using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
				_activityContext = jc.GetStatic<AndroidJavaObject>("currentActivity");
			}
			using (AndroidJavaClass jc = new AndroidJavaClass("com.fenvora.nativehelper.NativeHelper")) {
				if (jc != null) {
					_nativeHelper = jc.CallStatic<AndroidJavaObject>("instance");
				}
			}
		}
	}

	public void Toast(string msg)
	{
		_nativeHelper.Call("setContext", _activityContext);

		// showMessage is posted with runOnUiThread because Android UI work has to run on the main
		// thread.
		_activityContext.Call("runOnUiThread", new AndroidJavaRunnable(()=> {
			_nativeHelper.Call("showMessage", msg);
		}));
	}

	public void CallJavaFunc(string strFuncName, string strTemp) {
		// If the activity was not obtained, the call is silently skipped.
		if(_activityContext == null) return;
		_activityContext.Call(strFuncName, strTemp);
	}

	public void GetFreeDiskSpace() {
	}
}
