/*
 * Builds named scroll panels from a prefab, fills each with one button per name in a five-column
 * grid, and filters those buttons by search text. CreateScroll clones ScrollSample under this
 * object and creates each button through CreateButton, which places it with SortButton. It then
 * registers the panel and its buttons under the scroll name and leaves the panel hidden. GetScroll
 * shows one registered panel. ButtonSearch re-packs the matching buttons of a registered scroll
 * into grid order and resizes its content to the matched rows.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ECT_ScrollManager : MonoBehaviour
{
	public GameObject ScrollSample;			//스크롤 생성 오브젝트
	public GameObject ButtonSample;			//버튼 생성 오브젝트
	
	Dictionary<string, GameObject> Scroll_List = new Dictionary<string, GameObject>();		//스크롤 리스트
	Dictionary<string, List<GameObject>> Button_List = new Dictionary<string, List<GameObject>>();		//생성된 버튼 리스트
	
	//scroll_name으로 생성된 스크롤을 search_name으로 검색
	public void ButtonSearch(string scroll_name, string search_name)
	{
		// Every space-separated word must appear in the button name, ignoring case, so "red sw"
		// matches "RedSword"; an empty search gives one empty word, which every name contains, so
		// all buttons show.
		string[] search_word = search_name.Split(' ');
		
		List<GameObject> ButtonList;
		if(Button_List.TryGetValue(scroll_name, out ButtonList))
		{
			int use_button = 0;
			for(int i = 0; i < ButtonList.Count; i++)
			{
				ButtonList[i].SetActive(false);
				for(int j = 0; j < search_word.Length; j++)
				{
					if(ButtonList[i].name.ToLower().Contains(search_word[j].ToLower()))
					{
						// Reaching the last word means every earlier word already matched, because
						// a miss breaks out of the loop.
						if(j >= search_word.Length-1)
						{
							ButtonList[i].SetActive(true);
							// use_button counts only matches, so shown buttons fill grid slots 0,
							// 1, 2 and so on with no gaps left by hidden ones.
							SortButton(use_button++, ButtonList[i]);
						}
					}
					else
						break;
				}
			}
			// Rounds up so a partial last row counts: 7 matches give 2 rows, so ContentLength is
			// 150.
			int btn_num = (use_button + 4) / 5;
			
			// The scroll area is found through the first button's parents, so this needs the
			// scroll to hold at least one button.
			tk2dUIScrollableArea AreaScrollpage = ButtonList[0].GetComponentInParent<tk2dUIScrollableArea>();
			tk2dUIScrollbar UpdownScroll = AreaScrollpage.GetComponentInChildren<tk2dUIScrollbar>();
			
			AreaScrollpage.ContentLength = btn_num * 75;
			// Jumps back to the top without raising the scrollbar's change events.
			UpdownScroll.SetScrollPercentWithoutEvent(0);
		}
		else
		{
			Debug.Log("Error");
		}
	}
	
	//해당 이름의 스크롤이 있나 검색
	public GameObject GetScroll(string search_name)
	{
		GameObject ScrollName;
		if(Scroll_List.TryGetValue(search_name, out ScrollName))
		{
			// Hides every child of this manager, which includes all other scroll panels, before
			// showing the requested one.
			for(int i = 0; i < this.transform.childCount; i++)
			{
				this.transform.GetChild(i).gameObject.SetActive(false);
			}
			ScrollName.SetActive(true);
			return ScrollName;
		}
		else
		{
			Debug.Log("Error, Error, Error");
			return null;
		}
	}
	
	//스크롤 생성
	public void CreateScroll(string scroll_name, List<string> create_list)
	{
		GameObject scroll = Instantiate(ScrollSample, Vector3.zero, Quaternion.identity) as GameObject;
		scroll.SetActive(true);
		scroll.transform.parent = this.transform;
		scroll.transform.localPosition = Vector3.zero;
		scroll.name = scroll_name;
		
		// Buttons are parented to the first child of the panel's "Container" child.
		Transform Content = scroll.transform.FindChild("Container").GetChild(0);
		
		if(create_list != null)
		{
			List<GameObject> Button_Sample = new List<GameObject>();
			for(int i = 0; i < create_list.Count; i++)
			{
				Button_Sample.Add(CreateButton(Content, create_list[i], i));
			}
			// Dictionary.Add throws if a scroll with this name was already created.
			Button_List.Add(scroll_name, Button_Sample);
		}
		else
		{
			Debug.LogError("Check out Scroll!!");
			// A null list leaves nothing behind: the clone is destroyed and neither dictionary
			// gets an entry.
			Destroy(scroll);
			return;
		}
		
		int btn_num = (create_list.Count + 4) / 5;
		
		tk2dUIScrollableArea AreaScrollpage = scroll.GetComponent<tk2dUIScrollableArea>();
		tk2dUIScrollbar UpdownScroll = scroll.GetComponentInChildren<tk2dUIScrollbar>();
		
		AreaScrollpage.ContentLength = btn_num * 75;
		UpdownScroll.SetScrollPercentWithoutEvent(0);
		Scroll_List.Add(scroll_name, scroll);
		// New panels start hidden; GetScroll is what shows them.
		scroll.SetActive(false);
	}
	
	//잘 정렬 된 버튼 생성 후 생성된 버튼 리턴
	GameObject CreateButton(Transform parent_trans, string create_name, int create_num)
	{
		GameObject btn = Instantiate(ButtonSample, Vector3.zero, Quaternion.identity) as GameObject;
		btn.SetActive(true);
		btn.transform.parent = parent_trans;
		btn.name = create_name;
		// The label shows the same name that ButtonSearch matches against.
		btn.GetComponentInChildren<tk2dTextMesh>().text = create_name;
		
		SortButton(create_num, btn);
		
		return btn;
	}
	
	//버튼을 정렬
	void SortButton(int sort_num, GameObject button)
	{
		// Five columns 150 apart and rows 75 down, so index 7 lands at (300, -75).
		Vector3 button_pos = new Vector3((sort_num % 5) * 150, (sort_num / 5) * -75, 0);
		button.transform.localPosition = button_pos;
	}
}
