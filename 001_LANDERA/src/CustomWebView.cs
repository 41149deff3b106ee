/*
 * Wraps a native Android web view reached through Unity's Java bridge. Init stores a message
 * callback, creates the Java object and passes it this GameObject's name. The other calls reach
 * the Java object only while it exists. OnSendWebMessage hands incoming text to the stored
 * callback.
 */
using UnityEngine;

public class CustomWebView : MonoBehaviour {

    public delegate void WebMessageDelegate(string message);       
    WebMessageDelegate cb;

    AndroidJavaObject cwv = null;

    public void Init (WebMessageDelegate callback)
    {
        cb = callback;
        cwv = new AndroidJavaObject ("com.evlerel.hsp.unitywebview.CustomWebView");
        cwv.Call ("init", gameObject.name);
    }

    public void SetVisibility(bool visible)
    {
        if (cwv != null) {
            cwv.Call ("setVisibility", visible);
        }
    }

    public void SetMargins(int left, int right, int top, int bottom)
    {
        if (cwv != null) {
            cwv.Call ("setMargins", left, right, top, bottom);
        }
    }

    public void LoadUrl(string url, bool visible = true)
    {
        if (cwv != null) {
            cwv.Call ("loadUrl", url, visible);
        }
    }

    public void LoadData(string data, bool visible = true)
    {
        if (cwv != null) {
            // The HTML goes out with a fixed UTF-8 HTML MIME type and an empty string before the
            // visibility flag.
            cwv.Call("loadData", data, "text/html; charset=UTF-8", string.Empty, visible);
        }
    }

    public void Destroy ()
    {
        if (cwv != null) {
            cwv.Call ("destroy");
            // Clearing the reference turns every later call into a no-op until Init runs again.
            cwv = null;
        }
    }

    public void OnSendWebMessage(string message)
    {
        // Init(null) is allowed, and in that case incoming messages are dropped here.
        if(cb != null) 
            cb(message);
    }
}
