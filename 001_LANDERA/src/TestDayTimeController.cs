/*
 * Test scene for tinting backgrounds by time of day. Each background sprite's material gets a
 * _TimeMap texture and a _Depth of depth/100 from its BgDaytimeProperties, refreshed every Update
 * so inspector edits show at once. OnGUI buttons switch between the evening map, the night map and
 * no map.
 */
using UnityEngine;

public class TestDayTimeController : MonoBehaviour
{
	public tk2dSprite[] bgSprites;
	public Texture2D texDayMap;
	public Texture2D texEveningMap;
	public Texture2D texNightMap;
	public TexelSprite sprTimemap;

	void Awake()
	{
	}

	void Start()
	{
		// Replaces any assigned day map with a white 10x197 texture; the scene then opens on the
		// evening map.
		texDayMap = new Texture2D(10, 197);
		Color[] pixels = texDayMap.GetPixels();
		for (int i = 0; i < pixels.Length; ++i)
		{
			pixels[i] = Color.white;
		}
		texDayMap.SetPixels(pixels);
		texDayMap.Apply();
		SetTimeMap(texEveningMap);
	}

	void SetTimeMap(Texture2D map)
	{
		foreach (tk2dSprite sprite in bgSprites)
		{
			sprite.color = Color.white;
			sprite.renderer.material.SetTexture("_TimeMap", map);
			BgDaytimeProperties prop = sprite.gameObject.GetComponent<BgDaytimeProperties>();
			if (prop != null)
			{
				sprite.renderer.material.SetFloat("_Depth", prop.depth / 100.0f);
			}
		}
		// The preview sprite shows whichever map is active, including null for DAY.
		sprTimemap.renderer.material.mainTexture = map;
	}

	void Update()
	{
		foreach (tk2dSprite sprite in bgSprites)
		{
			BgDaytimeProperties prop = sprite.gameObject.GetComponent<BgDaytimeProperties>();
			if (prop != null)
			{
				sprite.renderer.material.SetFloat("_Depth", prop.depth / 100.0f);
			}
		}
	}

	void UpdateDaytime()
	{
	}

	void OnGUI()
	{
		Rect r = new Rect(10, 10, 100, 100);
		if (GUI.Button(r, "EVENING"))
		{
			SetTimeMap(texEveningMap);
		}

		r.x += 110;
		if (GUI.Button(r, "NIGHT"))
		{
			SetTimeMap(texNightMap);
		}

		r.x += 110;
		if (GUI.Button(r, "DAY"))
		{
			SetTimeMap(null);
		}
	}
}
