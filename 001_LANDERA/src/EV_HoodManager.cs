/*
 * Maps two-letter codes to hood objects and finds hood textures by name fragment. TextureLoad must
 * run before getTexture. Each call appends again, so repeated calls add duplicates.
 */
using UnityEngine;
using System.Collections.Generic;

public class EV_HoodManager : MonoBehaviour {

	// 모자 종류 (후드 Hood )
	public GameObject SW_Hood;
	public GameObject HA_Hood;
	public GameObject AR_Hood;
	public GameObject HU_Hood;
	public GameObject WI_Hood;
	public GameObject PR_Hood;
	
	// 모자 후드 색
	private Texture SelectTex;
	public List<Texture> HoodTex = new List<Texture>();
	
	public void TextureLoad()
	{
		// "accessory/texture/"
		Texture[] tex = Resources.LoadAll<Texture> ("accessory/texture/");
		for (int i = 0; i < tex.Length; i++) 
		{
			// Keeps only textures whose name contains "manteau".
			if(tex[i].name.IndexOf("manteau")>=0)
			{
				HoodTex.Add(tex[i]);
			}
		}
	}
	//  후드 설정
	public GameObject getHood(string name)
	{
		switch(name)
		{
		case "wa":
			return SW_Hood;
		case "pa":
			return HA_Hood;
		case "ar":
			return AR_Hood;
		case "hu":
			return HU_Hood;
		case "wi":
			return WI_Hood;
		case "pr":
			return PR_Hood;
		}
		// Any other code gives null.
		return null;
	}
	
	//  후드 텍스쳐 설정
	public Texture getTexture(string name)
	{
		for (int i = 0; i < HoodTex.Count; i++) 
		{
			// Substring match, so the first loaded texture containing name wins; no match returns
			// null.
			if (HoodTex[i].name.IndexOf(name)>=0)
			{
				return HoodTex[i];
			}
		}
		return null;
	}
}
