/*
 * Controls one team panel in the PvP waves party select. Join clicks are forwarded with this
 * panel's _teamIdx. Leader mode shows a set-leader button and restarts an arrow tween for each
 * filled party slot in that team's preset.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class StageHeroIconMgr : MonoBehaviour {

	[SerializeField]
	private PvPWavesPartySelect _partySelectMgr;
	[SerializeField]
	private int _teamIdx;
	[SerializeField]
	public StageHeroIcon[] _heroIcons;

	[SerializeField]
	private List<TweenPosition> _tweenArrows;
	[SerializeField]
	private List<GameObject> _goSetLeaderBtns;
	[SerializeField]
	private GameObject _goBtnJoin;

	public void OnBtnJoinClick()
	{
		_partySelectMgr.OnBtnJoinClick(_teamIdx);
	}

	public void SetJoinBtn( bool active )
	{
		_goBtnJoin.SetActive( active );
	}

	public void SetLeaderMode( bool active )
	{
		if (active)
		{
			int i = 0;

			// Index i pairs arrow i, leader button i and PartyIDList slot i. _goSetLeaderBtns and
			// the PartyIDList therefore need at least as many entries as _tweenArrows.
			foreach (TweenPosition tween in _tweenArrows)
			{
				if (String.IsNullOrEmpty(_partySelectMgr._presetMgr.PresetList[_teamIdx].PartyIDList[i]))
				{
					_goSetLeaderBtns[i].SetActive(false);
					// For an empty slot the arrow's tween stops, but its GameObject keeps its
					// current active state.
					tween.enabled = false;
				}
				else
				{
					_goSetLeaderBtns[i].SetActive(true);
					tween.gameObject.SetActive(true);
					tween.enabled = true;
					tween.Reset();
					tween.PlayForward();
				}
				i++;
			}
		}
		else
		{
			// Turning leader mode off hides only the buttons; the arrow tweens are left as they
			// are.
			foreach (GameObject go in _goSetLeaderBtns)
			{
				go.SetActive(active);
			}
		}
	}
}
