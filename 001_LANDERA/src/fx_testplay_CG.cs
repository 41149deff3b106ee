/*
 * The Play button finds the first child of vfxobj with an Animation and, if one is found, restarts
 * vfxobj by turning it off and on. Otherwise it logs which lookup failed.
 */
using UnityEngine;

public class fx_testplay_CG : MonoBehaviour {
	private Animation player;
	public GameObject vfxobj;
	
	
	
	void Start () {
	}
	
	
	void OnGUI()
	{
		Rect btnRect = new Rect(100.0f, 200.0f, 200.0f, 100.0f);
		
		if(GUI.Button(btnRect, "Play")) {
			 
			if(vfxobj != null)
			{
				Transform trObj = vfxobj.transform;
				for (int i = 0; i < trObj.childCount; ++i) {
					if (trObj.GetChild(i).GetComponent<Animation>()) {
						player = trObj.GetChild(i).GetComponent<Animation>();
						break;
					}
				}
				
			}

			else
				Debug.Log("null obj");
			
			// player keeps its value from earlier presses, so a later press still toggles even if
			// no child now has an Animation.
			if(player != null)
			{
				vfxobj.SetActive (false);
				vfxobj.SetActive (true);
			}
			
			else if(vfxobj != null)
				Debug.Log(vfxobj.gameObject.name + " (Obj Name): animaion null");
			
		}
	}
}
