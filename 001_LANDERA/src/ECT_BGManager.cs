/*
 * Cycles through background stage prefabs loaded from Resources, keeping one instance under this
 * object and showing its name in BG_text. The first BG_Right or BG_Left call only loads the list
 * and shows index 0. Later calls step select_num, wrapping at either end, and rebuild the
 * instance.
 */
using UnityEngine;
using System.Collections.Generic;

public class ECT_BGManager : MonoBehaviour {
	
	private List<GameObject> BG = new List<GameObject>();
	
	private GameObject SelectBG;
	
	private int select_num = 0;
	
	public tk2dTextMesh BG_text;
	
	private bool bgLoad = false;
	
	private void BG_Load ()
	{
		
		var bg = Resources.LoadAll<GameObject>("BG/");
		
		for(int i = 0 ; i < bg.Length ; i++)
		{
			// Keeps only prefab names containing BG_ and skips any containing BG_THEATRE.
			if(bg[i].name.Contains("BG_") == true 
			   && bg[i].name.Contains("BG_THEATRE") == false)
				BG.Add(bg[i]);
		}
		
		BG_Create(0);
	}
	
	void BG_Create (int num)
	{
		// The previous instance is destroyed before the next stage is created under this object.
		if(SelectBG != null)
		{
			Destroy(SelectBG);
		}
		SelectBG = Instantiate(BG[num]) as GameObject;
		SelectBG.name = BG[num].name;
		// The "groud" child is pushed to z -1000, which keeps x and y.
		SelectBG.transform.position = new Vector3(-250,0,0);
		
		Transform temp = SelectBG.transform.FindChild("groud");
		if(temp)
		{
			temp.position = new Vector3(temp.position.x,temp.position.y,-1000);
		}
		
		SelectBG.transform.parent = transform;
		
		BG_text.text = SelectBG.name;
	}
	
	void BG_Right ()
	{
		if(bgLoad == false)
		{
			BG_Load ();
			bgLoad = true;
		}
		
		else
		{
			// With three stages, index 2 wraps to 0 and 0 steps back to 2.
			if(select_num < BG.Count -1)
			{
				select_num++;
			}
			
			else
			{
				select_num = 0;
			}
			
			BG_Create (select_num);
		}
	}
	
	void BG_Left ()
	{
		if(bgLoad == false)
		{
			BG_Load ();
			bgLoad = true;
		}
		
		else
		{
			if(select_num > 0)
			{
				select_num--;
			}
			
			else
			{
				select_num = BG.Count - 1;
			}
			
			BG_Create (select_num); 
		}
	}
}
