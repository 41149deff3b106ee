/*
 * A popup listing weekly PvP top rankers. Init creates one TopRankerView for each PvPWeeklyResult
 * definition that passes HasRanker and adds it to the scroll area's layout. Exit pops the popup
 * with the destroy flag true, and ExitDontDestroy pops it with the flag false.
 */
using System.Collections.Generic;
using UnityEngine;

public class TopRankerPopup : Popup
{
	[SerializeField]
	private TopRankerView _prefab;
	[SerializeField]
	private tk2dUIScrollableArea _scroll;

	private List<TopRankerView> _views = new List<TopRankerView>();

	public override void Init()
	{
		var datas = LocalDatabase.Shared.GetDefinitions<PvPWeeklyResult>();
		for (int i = 0; i < datas.Length; i++)
		{
			// Passes the 1-based position i+1 for the definition at index i.
			if (PvPWeeklyResult.HasRanker(i+1))
			{
				AddView(datas[i]);
			}
		}
	}

	public override void OnReactive()
	{
		base.OnReactive();
	}

	public override void Exit()
	{
		PopupUIManager.Shared.ListPop(this, true);
	}

	public void ExitDontDestroy()
	{
		PopupUIManager.Shared.ListPop(this, false);
	}

	void Awake()
	{
		// Sets the scrollbar length to the visible area length once, before Init adds any views.
		_scroll.scrollBar.scrollBarLength = _scroll.VisibleAreaLength;
	}

	void AddView(PvPWeeklyResult r)
	{
		GameObject go = Instantiate(_prefab.gameObject) as GameObject;

		var v = go.GetComponent<TopRankerView>();
		v.Set(r);

		_views.Add(v);

		_scroll.ContentLayoutContainer.AddLayout(go.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
		// Resets local Z to zero after the view is placed in the layout.
		v.transform.SetLocalZ(0);
	}
}
