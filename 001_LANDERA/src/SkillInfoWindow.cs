/*
 * Text popup for a skill description: setting SkillInfoDesc recentres the text by its estimated
 * bounds, offset 11 units left, and any left mouse press hides the window.
 */
using UnityEngine;

public class SkillInfoWindow : MonoBehaviour
{

	[SerializeField] tk2dTextMesh skillInfoDesc;

	public string SkillInfoDesc
	{
		get
		{
			return skillInfoDesc.text;
		}
		set
		{
			skillInfoDesc.text = value;
			
			Bounds bounds = skillInfoDesc.GetEstimatedMeshBoundsForString (skillInfoDesc.text);
			skillInfoDesc.transform.SetLocalX( -bounds.center.x - 11);
		}
		
	}

	void Update()
	{
		if(Input.GetMouseButtonDown(0))
		{
			this.gameObject.SetActive(false);
		}
	}
}
