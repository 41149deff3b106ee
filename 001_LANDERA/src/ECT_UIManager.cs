/*
 * Forwards scroll creation and selection calls unchanged to the assigned ECT_ScrollManager,
 * discarding the panel GetScroll returns.
 */
using UnityEngine;
using System.Collections.Generic;

public class ECT_UIManager : MonoBehaviour
{
	public ECT_ScrollManager ScrollManager;
	
	public tk2dTextMesh ClassText;
	public tk2dTextMesh TextureText;
	public tk2dTextMesh MonsText;
	public tk2dTextMesh MonsTextureText;

	public void CreateScroll(string obj_type, List<string> name_list)
	{
		ScrollManager.CreateScroll(obj_type, name_list);	
	}
	
	public void GetScroll(string scroll_name)
	{
		ScrollManager.GetScroll(scroll_name);
	}
}
