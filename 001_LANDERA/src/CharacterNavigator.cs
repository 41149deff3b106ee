/*
 * Shows left and right arrow buttons with the neighbouring entry's grade and face portrait for a
 * position in one of two lists, either character definitions or battle units. Init picks the list
 * and index. After that, setting CurrIdx, directly or through the button handlers, redraws the
 * buttons, and the handlers then raise OnLeftBtnClick or OnRightBtnClick.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterNavigator : MonoBehaviour
{
	[SerializeField]
	private GameObject _btnLeft = null;
	[SerializeField]
	private GameObject _btnRight = null;
	[SerializeField]
	private tk2dClippedSprite _portraitLeft;
	[SerializeField]
	private tk2dClippedSprite _portraitRight;
	[SerializeField]
	private tk2dTextMesh _txtStarCountLeft;
	[SerializeField]
	private tk2dTextMesh _txtStarCountRight;

	private List<BattleCharacterDefinition> _defList;
	private List<BattleUnitDefinition> _unitList;

	/// <summary>
	/// -1 means no selection and hides both buttons.
	/// </summary>
	private int _currIdx = -1;
	public int CurrIdx
	{
		get
		{ 
			return _currIdx; 
		}
		set
		{
			// Redraws only when the value changes; the character list takes precedence when both
			// lists are set.
			if (_currIdx != value)
			{
				_currIdx = value;
				
				if (_defList != null)
				{
					UpdateState();
				}
				else if (_unitList != null)
				{
					UpdateState_UnitList();
				}
			}
		}
	}

	public VoidDelegate OnLeftBtnClick;
	public VoidDelegate OnRightBtnClick;

	void Awake()
	{
		// Pushes the buttons outward by the screen margin scaled by the screen ratio, the left one
		// by the negative amount.
		float MarginX = UIScreenHelper.Shared.ScreenSizeMarginX * UIScreenHelper.Shared.ScreenSizeRatio;
		KyExtension.AddLocalX(_btnLeft.transform, -MarginX);
		KyExtension.AddLocalX(_btnRight.transform, MarginX);
	}

	public void Init(List<BattleCharacterDefinition> defList, int currIdx)
	{
		_defList = defList;
		CurrIdx = currIdx;
		// Called explicitly because the setter skips the redraw when currIdx equals the current
		// index.
		UpdateState();
	}

	public void Init(List<BattleUnitDefinition> unitList, int currIdx)
	{
		_defList = null;
		// _defList was cleared just above so the CurrIdx setter routes to UpdateState_UnitList
		// instead of the character list.
		_unitList = unitList;
		CurrIdx = currIdx;
		UpdateState_UnitList();
	}

	void UpdateState()
	{
		// A button shows only when a neighbour exists: in a list of 3, index 0 shows right, 2
		// shows left and 1 shows both; a single-entry list shows neither.
		if ((CurrIdx == -1) || (_defList.Count == 1))
		{
			_btnLeft.SetActive(false);
			_btnRight.SetActive(false);
		}
		else if (CurrIdx == 0)
		{
			_btnLeft.SetActive(false);
			_btnRight.SetActive(true);
		}
		else if (CurrIdx == _defList.Count - 1)
		{
			_btnLeft.SetActive(true);
			_btnRight.SetActive(false);
		}
		else
		{
			_btnLeft.SetActive(true);
			_btnRight.SetActive(true);
		}

		// Neighbour data is read only for visible buttons, so CurrIdx - 1 and + 1 stay inside the
		// list whenever CurrIdx is within it.
		if (_btnLeft.activeSelf)
		{
			_txtStarCountLeft.text = _defList[CurrIdx - 1].grade.ToString();
			_portraitLeft.SetSprite(ResourceManager.Shared.AllFaceCollection, _defList[CurrIdx - 1].FaceImageResourceName);
		}

		if (_btnRight.activeSelf)
		{
			_txtStarCountRight.text = _defList[CurrIdx + 1].grade.ToString();
			_portraitRight.SetSprite(ResourceManager.Shared.AllFaceCollection, _defList[CurrIdx + 1].FaceImageResourceName);
		}
	}

	/// <summary>
	/// Same button rules as UpdateState, but the grade comes from each unit's character and the
	/// portrait name from GetUnitFaceTexture.
	/// </summary>
	void UpdateState_UnitList()
	{
		if ((CurrIdx == -1) ||
			(_unitList.Count == 1))
		{
			_btnLeft.SetActive(false);
			_btnRight.SetActive(false);
		}
		else if (CurrIdx == 0)
		{
			_btnLeft.SetActive(false);
			_btnRight.SetActive(true);
		}
		else if (CurrIdx == _unitList.Count - 1)
		{
			_btnLeft.SetActive(true);
			_btnRight.SetActive(false);
		}
		else
		{
			_btnLeft.SetActive(true);
			_btnRight.SetActive(true);
		}

		if (_btnLeft.activeSelf)
		{
			_txtStarCountLeft.text = _unitList[CurrIdx - 1].character.grade.ToString();
			_portraitLeft.SetSprite(ResourceManager.Shared.AllFaceCollection, _unitList[CurrIdx - 1].GetUnitFaceTexture());
		}

		if (_btnRight.activeSelf)
		{
			_txtStarCountRight.text = _unitList[CurrIdx + 1].character.grade.ToString();
			_portraitRight.SetSprite(ResourceManager.Shared.AllFaceCollection, _unitList[CurrIdx + 1].GetUnitFaceTexture());
		}
	}

	public void tk2d_OnBtnLeft()
	{
		// The index changes before the callback runs, so OnLeftBtnClick sees the new CurrIdx.
		CurrIdx -= 1;

		if (OnLeftBtnClick != null)
		{
			OnLeftBtnClick();
		}
	}

	public void tk2d_OnBtnRight()
	{
		CurrIdx += 1;

		if (OnRightBtnClick != null)
		{
			OnRightBtnClick();
		}
	}
}
