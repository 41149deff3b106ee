/*
 * Keeps two kinds of search-filterable buttons in one tk2d scroll area: a flat list of effect
 * buttons, and animation buttons grouped by class name, each class in its own cloned content
 * panel. Buttons are created hidden. setButtonTypeEffect and setButtonTypeAni switch mode, lay the
 * chosen set out with ButtonSort and rerun Search. Search filters the current set by the input
 * text and points the scroll area at the active panel. select_className, set only by
 * AniButtonSort, decides which class panel stays visible and which class Search filters.
 */
using UnityEngine;
using System.Collections.Generic;

public class EV_ButtonManager : MonoBehaviour {
	public EV_Manager Manager;
	public tk2dUIScrollableArea Scroll;
	public Transform EffectContents;
	public GameObject AniContents;
	public GameObject EffectButtonOrigin;
	public GameObject AniButtonOrigin;
	public EV_ButtonType SetButtonType;
	public UIInput inputText;

	/// <summary>
	/// Maps a class name to its cloned panel; Ani_Button holds that class's buttons and
	/// Ani_Class_Name keeps the classes in creation order for iteration.
	/// </summary>
	private Dictionary<string, Transform> AniContentsList = new Dictionary<string, Transform> ();
	private List<Transform> Effect_Button = new List<Transform> ();
	private List<string>  Ani_Class_Name = new List<string>();
	private Dictionary<string, List<Transform>> Ani_Button = new Dictionary<string, List<Transform>> ();
	/// <summary>
	/// Reused result lists, cleared at the start of each Search.
	/// </summary>
	private List<Transform> SaveEffect = new List<Transform>();
	private List<Transform> SaveAni = new List<Transform>();
	/// <summary>
	/// Stays empty until AniButtonSort is given a registered class, so an animation search before
	/// that finds nothing.
	/// </summary>
	private string select_className = string.Empty;

	/// <summary>
	/// Reruns the search while the input field is focused and a key was pressed this frame; the
	/// name is not a Unity message, so another component must call it.
	/// </summary>
	public void InputUpdate()
	{
		if(inputText.isSelected && Input.anyKeyDown)
		{
			Search(inputText.value);
		}
	}

	public void Create_EffectButton(string name)
	{
		Transform button_Trans;
		
		// The first effect button is the origin object itself, moved and renamed; only later
		// buttons are clones of it.
		if(Effect_Button.Count == 0)
		{
			button_Trans = EffectButtonOrigin.transform;
		}
		else
		{
			button_Trans = (Instantiate(EffectButtonOrigin) as GameObject).transform;
		}
		button_Trans.parent = EffectContents.GetChild(0);
		button_Trans.GetChild(0).GetComponent<tk2dTextMesh>().text = name;
		button_Trans.localPosition = Vector3.zero;
		button_Trans.gameObject.name = name;
		button_Trans.gameObject.SetActive(false);
		Effect_Button.Add(button_Trans);
	}
	
	public void Create_AniButton(string name, string className)
	{
		List<Transform> ClassSaveList;
		Transform button_Trans;
		if(!Ani_Button.ContainsKey(className))
		{
			// The first button of a class creates that class's panel by cloning the AniContents
			// template beside it.
			Transform aniContents = (Instantiate(AniContents) as GameObject).transform;
			aniContents.parent = AniContents.transform.parent; 
			aniContents.position = AniContents.transform.position;
			aniContents.gameObject.name = className;
			// Removes the first child of the clone's first child, the same holder that new buttons
			// are parented to.
			Destroy(aniContents.GetChild(0).GetChild(0).gameObject);
			AniContentsList.Add(className, aniContents);
			List<Transform> AniList = new List<Transform>();
			Ani_Button.Add(className, AniList);
			Ani_Class_Name.Add(className);
		}
		// Always succeeds here, since the block above registers any missing class.
		if(Ani_Button.TryGetValue(className, out ClassSaveList))
		{
			button_Trans = (Instantiate(AniButtonOrigin) as GameObject).transform;
			Transform getTrans;
			AniContentsList.TryGetValue(className, out getTrans);
			button_Trans.parent = getTrans.GetChild(0);
			button_Trans.GetChild(0).GetComponent<tk2dTextMesh>().text = name;
			button_Trans.localPosition = Vector3.zero;
			button_Trans.gameObject.name = name;
			button_Trans.gameObject.SetActive(false);
			ClassSaveList.Add(button_Trans);
		}
	}
	
	public void setButtonTypeEffect()
	{
		SetButtonType = EV_ButtonType.Effect;
		EffectContents.gameObject.SetActive(true);
		// Hides every class panel so only the effect panel is visible.
		for(int i = 0; i < Ani_Class_Name.Count; i++)
		{
			Transform className_Trans;
			if(AniContentsList.TryGetValue(Ani_Class_Name[i], out className_Trans))
			{
				className_Trans.gameObject.SetActive(false);
			}
		}
		EffectButtonSort();
		Search(inputText.value);
	}
	
	public void setButtonTypeAni(string name)
	{
		SetButtonType = EV_ButtonType.Ani;
		EffectContents.gameObject.SetActive(false);
		for(int i = 0; i < Ani_Class_Name.Count; i++)
		{
			Transform className_Trans;
			if(AniContentsList.TryGetValue(Ani_Class_Name[i], out className_Trans))
			{
				className_Trans.gameObject.SetActive(false);
			}
		}
		// An unregistered name leaves the mode as Ani but keeps the previous select_className.
		AniButtonSort(name);
		Search (inputText.value);
	}

	void Search (string name)
	{
		// Filtering reads the input field directly; all words must appear in the name, ignoring
		// case, e.g. "hit fx" keeps "HitFxBig".
		string[] searchText = inputText.value.Split(' ');
		switch(SetButtonType)
		{
		case EV_ButtonType.Effect:
			SaveEffect.Clear();
			for (int i = 0; i < Effect_Button.Count; i++){
				Effect_Button[i].gameObject.SetActive (false);
				for (int j = 0; j < searchText.Length; j++){
					if (Effect_Button [i].gameObject.name.ToLower ().Contains (searchText [j].ToLower ())) {
						// Only a button whose loop reaches the last word, with none failing, is
						// kept.
						if(j >= searchText.Length - 1)
						{
							SaveEffect.Add(Effect_Button[i]);
						}
					}
					else
						break;
				}
			}
			ButtonSort(SaveEffect);
			Scroll.ContentLayoutContainer = EffectContents.GetComponent<tk2dUILayoutContainerSizer>();
			Scroll.contentContainer = EffectContents.gameObject;
			break;
		case EV_ButtonType.Ani:
			SaveAni.Clear();
			List<Transform> ClassSaveList;
			if(Ani_Button.TryGetValue(select_className, out ClassSaveList))
			{
				for (int i = 0; i < ClassSaveList.Count; i++){
					ClassSaveList[i].gameObject.SetActive (false);
					for(int j =0; j < searchText.Length; j++){
						if (ClassSaveList [i].gameObject.name.ToLower ().Contains (searchText [j].ToLower ())) {
							if(j >= searchText.Length - 1)
							{
								SaveAni.Add(ClassSaveList[i]);
							}
						}
						else
						{
							break;
						}
					}
				}
				Transform ClassTrans;
				if(AniContentsList.TryGetValue(select_className, out ClassTrans))
				{
					ButtonSort(SaveAni);
					Scroll.ContentLayoutContainer = ClassTrans.GetComponent<tk2dUILayoutContainerSizer>();
					Scroll.contentContainer = ClassTrans.gameObject;
				}
			}
			break;
		}
	}
	
	public void ButtonSort(List<Transform> sortButton)
	{
		// Hides all effect buttons and every class panel except the selected one, then shows only
		// the buttons passed in.
		for(int i = 0; i < Effect_Button.Count; i++)
		{
			Effect_Button[i].gameObject.SetActive (false);
		}
		for(int i = 0; i < Ani_Class_Name.Count; i++)
		{
			Transform className_Trans;
			if(select_className != Ani_Class_Name[i] && AniContentsList.TryGetValue(Ani_Class_Name[i], out className_Trans))
			{
				className_Trans.gameObject.SetActive(false);
			}
		}
		int start_X = 0;
		int start_Y = 0;

		for(int i = 0; i < sortButton.Count; i++)
		{
			// Index 7 sits at column 1, row 1, so its position is (220, -70).
			sortButton[i].localPosition = new Vector3((start_X * 160) + 60, start_Y * -70, 0);
			sortButton[i].gameObject.SetActive (true);
			// Columns 0 to 5 fill before wrapping, giving six buttons per row.
			if(start_X < 5)
			{
				start_X ++;
			}
			else
			{
				start_X = 0;
				start_Y ++;
			}
		}
		// Rounds up so a partial row counts: 13 buttons give 3 rows, ContentLength 210.
		Scroll.ContentLength = 70 * ((sortButton.Count + 5) / 6);
	}
	
	public void EffectButtonSort()
	{
		// Lays out every effect button regardless of search text; setButtonTypeEffect then filters
		// them with Search.
		ButtonSort(Effect_Button);
		Scroll.ContentLayoutContainer = EffectContents.GetComponent<tk2dUILayoutContainerSizer>();
		Scroll.contentContainer = EffectContents.gameObject;
	}
	
	public void AniButtonSort(string name)
	{
		List<Transform> aniList;
		if(Ani_Button.TryGetValue(name, out aniList))
		{
			select_className = name;
			ButtonSort(aniList);
			Transform aniContentsList;
			if(AniContentsList.TryGetValue(name, out aniContentsList))
			{
				Scroll.ContentLayoutContainer = aniContentsList.GetComponent<tk2dUILayoutContainerSizer>();
				// Shows the selected class panel, which setButtonTypeAni hid just before.
				Scroll.ContentLayoutContainer.gameObject.SetActive(true);
				Scroll.contentContainer = aniContentsList.gameObject;
			}
		}
	}
	
	public enum EV_ButtonType
	{
		Effect,
		Ani
	}
}
