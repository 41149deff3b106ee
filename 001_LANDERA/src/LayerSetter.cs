/*
 * Places every child text mesh at a z offset from the child sprite with the smallest z. It does
 * this on Awake and again every frame, in edit mode as well, so the text keeps its spacing as the
 * sprites move.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LayerSetter : MonoBehaviour {

	[SerializeField] float offsetZEachOthers = -10f;

	void Awake()
	{
		if (!enabled)
			return;

		Debug.LogError("Awake() called");
		// At least one child sprite is needed, or sprites[0] is out of range; inactive children
		// count too.
		var sprites = GetComponentsInChildren<tk2dBaseSprite>(true);
		tk2dBaseSprite highDepthSpr = sprites[0];
		for (int i=0; i<sprites.Length; ++i)
		{
			if (highDepthSpr.transform.position.z > sprites[i].transform.position.z)
			{
				highDepthSpr = sprites[i];
			}
		}

		var texts = GetComponentsInChildren<tk2dTextMesh>(true);
		foreach(var t in texts)
		{
			// Texts in this font get twice the offset: with the smallest z at -5 and an offset of
			// -10, they go to -25 and all other texts go to -15.
			if (t.font.name == "tk2d04bdata")
			{
				t.transform.SetZ(highDepthSpr.transform.position.z + offsetZEachOthers * 2f);
			}
			else
			{
				t.transform.SetZ(highDepthSpr.transform.position.z + offsetZEachOthers);
			}
		}
	}

	void Update()
	{
		Debug.LogError("Update() called");
		var sprites = GetComponentsInChildren<tk2dBaseSprite>(true);
		tk2dBaseSprite highDepthSpr = sprites[0];
		for (int i = 0; i < sprites.Length; ++i)
		{
			if (highDepthSpr.transform.position.z > sprites[i].transform.position.z)
			{
				highDepthSpr = sprites[i];
			}
		}

		var texts = GetComponentsInChildren<tk2dTextMesh>(true);
		foreach (var t in texts)
		{
			if (t.font.name == "tk2d04bdata")
			{
				t.transform.SetZ(highDepthSpr.transform.position.z + offsetZEachOthers * 2f);
			}
			else
			{
				t.transform.SetZ(highDepthSpr.transform.position.z + offsetZEachOthers);
			}
		}
	}
}
