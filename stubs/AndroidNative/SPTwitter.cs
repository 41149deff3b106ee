// Stand-in for the Android native plugin's Twitter client (SPTwitter): keeps the app keys it is
// given and records each post; nothing is posted.
using UnityEngine;

public class SPTwitter
{
	public static readonly SPTwitter instance = new SPTwitter();

	public string ConsumerKey;
	public string ConsumerSecret;

	public void Init(string consumerKey, string consumerSecret)
	{
		SdkCalls.Record("SPTwitter.Init()");
		ConsumerKey = consumerKey;
		ConsumerSecret = consumerSecret;
	}

	public void Post(string status)
	{
		SdkCalls.Record("SPTwitter.Post(" + status + ")");
	}

	public void Post(string status, Texture2D texture)
	{
		SdkCalls.Record("SPTwitter.Post(" + status + ", " + (texture == null ? "no image" : "an image") + ")");
	}
}
