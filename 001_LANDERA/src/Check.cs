using UnityEngine;
using System.Collections;

public class Check : MonoBehaviour {
	[SerializeField]
	tk2dSpriteFromTexture profile_image;
	
	/// <summary>
	/// Loads a fixed profile picture URL at startup.
	/// </summary>
	void Start() {
		SetImage("graph.facebook.com/1000000000000001/picture?width=66&height=66");
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void SetImage (string profile_url)
	{
		// Hidden while downloading so the old texture is not shown during the wait.
		profile_image.renderer.enabled = false;
		// Started by name, so Co_GetImage must keep this name and take one string argument.
		StartCoroutine("Co_GetImage", profile_url);
	}
	
	IEnumerator Co_GetImage(string profile_url)
	{
		// Wait until connection is established.
		// The www download is done in background.
		WWW www = new WWW(profile_url);
		yield return www;
		profile_image.renderer.enabled = true;
		profile_image.texture = www.texture;
		// One pixel per meter makes the sprite's world size equal to its pixel size, here 66 by
		// 66.
		profile_image.spriteCollectionSize.pixelsPerMeter = 1;
		profile_image.ForceBuild();
	}
}
