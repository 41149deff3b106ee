/*
 * Runs the daily attendance reward popup. Init fills the localized labels and lays out the
 * basic-reward panel. Set then stores the cumulative attendance day, places the day number between
 * its two labels and builds the reward grid from the attendance manager's ordered list. Set should
 * follow Init, because AlignTextX measures the label text that Init assigns. Update advances the
 * scrolling help text each frame, and Exit pops the popup from the popup manager's list.
 */
using UnityEngine;

public class AttendanceManagerUI : Popup
{
	private const float _kGRID_WIDTH = 78f;
	private const float _kGRID_HEIGHT = 78f;
	[SerializeField]private tk2dTextMesh _kTEXT_ATTENDANCE;
	[SerializeField]private tk2dTextMesh _kTEXT_ATTENDANCE_DAY;
	[SerializeField]private tk2dTextMesh _textAttencanceDay;
	[SerializeField]
	private tk2dTextMesh _textBasicRewardNumber;
	[SerializeField]
	private tk2dTextMesh _textBasicReward;
	[SerializeField]
	private tk2dSprite _basicRewardSprite;
	[SerializeField]
	private tk2dSlicedSprite _basicRewardPanel;
	[SerializeField]private tk2dTextMesh _title;
	[SerializeField]private MovingText _helpText;
	[SerializeField] private Transform _gridRoot;
	/// <summary>
	/// _rowSize is cells per row (column index j) and _lineSize is the number of rows. _totalCnt
	/// caps how many cells SetGrid creates, so at most _rowSize * _lineSize cells appear.
	/// </summary>
	[SerializeField] private int _rowSize;
	[SerializeField] private int _lineSize;
	[SerializeField] private int _totalCnt;
	[SerializeField] private int _rowGap;
	[SerializeField] private int _lineGap;	

	[SerializeField] private GameObject _Grid;
	/// <summary>
	/// Count of attendance days so far, counted from 1; the grid cell at index cumulatedday - 1 is
	/// marked as today.
	/// </summary>
	private int cumulatedday;

	public void Awake()
	{
	}

	void Update()
	{
		if(_helpText != null)
		{
			_helpText.AdvanceTime(
				Time.deltaTime);		
		}
	}

	public override void Init()
	{
		_kTEXT_ATTENDANCE.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_DAILY_REWARD_ATTENDANCE");
		_kTEXT_ATTENDANCE_DAY.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_DAILY_REWARD_ATTENDANCE2");
		_title.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_DAILY_REWARD_TITLE");
		// With no basic reward type the panel is hidden; otherwise it is shown with the number, icon
		// and label filled in.
		if (GlobalSettingData.Shared.DailyBasicRewardType == "NONE")
		{
			_basicRewardPanel.gameObject.SetActive(false);
		}
		else
		{
			_basicRewardPanel.gameObject.SetActive(true);
			// Gap in local units between the reward icon and the number it sits beside.
			float addvar = 6f;
			_textBasicReward.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_DAILY_REWARD_BASIC_REWARD");
			TextFontChanger textNumFC = _textBasicRewardNumber.GetComponent<TextFontChanger>();

			textNumFC.Change(GetRewardNumFontChangerIdx(GlobalSettingData.Shared.DailyBasicRewardType));
			_textBasicRewardNumber.text = GlobalSettingData.Shared.DailyBasicRewardValue.ToString();
			Bounds bound = _textBasicRewardNumber.GetEstimatedMeshBoundsForString(_textBasicRewardNumber.text);
			_basicRewardSprite.SetSprite(GetRewardTypeSpriteName(GlobalSettingData.Shared.DailyBasicRewardType));
			// bound.center.x - bound.extents.x is the number's left edge; subtracting the icon's
			// half-width and the gap gives the icon's centre. For example, a number centred at 20
			// with half-width 15 has its left edge at 5, so a 12-wide half icon lands at 5 - 12 -
			// 6 = -13.
			_basicRewardSprite.transform.SetLocalX(bound.center.x - bound.extents.x - _basicRewardSprite.GetUntrimmedBounds().extents.x - addvar);
		}
	}

	/// <summary>
	/// Unknown types fall back to the coin icon, the same as GOLD.
	/// </summary>
	private string GetRewardTypeSpriteName(string type)
	{
		switch (type)
		{
			case "JEWEL":
				return "ui_icon_crystal_01";
			case "GOLD":
				return "ui_icon_coin_01";
			case "HONOR":
				return "ui_icon_fame_01";
			case "GACHA_WEAPON":
				return "ui_icon_weapon_01";
			case "GACHA_HERO":
				return "ui_icon_soldier_01";
			case "MEAT":
				return "ui_icon_heart_01";
            case "POINT":
                return "ui_icon_card_01";
			default:
				return "ui_icon_coin_01";
		}
	}

	/// <summary>
	/// Returns the font index passed to TextFontChanger. GOLD, HONOR and any unlisted type,
	/// including POINT, share index 1.
	/// </summary>
	private int GetRewardNumFontChangerIdx(string type)
	{
		switch (type)
		{
			case "JEWEL":
				return 0;
			case "GOLD":
			case "HONOR":
				return 1;
			case "GACHA_WEAPON":
			case "GACHA_HERO":
				return 2;
			case "MEAT":
				return 3;
			default:
				return 1;
		}
	}

	public void Set(int cumul)
	{
		cumulatedday = cumul;
		_textAttencanceDay.text = cumulatedday.ToString();
		AlignTextX();
		SetGrid();
	}

	public override void Exit()
	{
		PopupUIManager.Shared.ListPop(this, true);
	}
	
	public void SetGrid()
	{
		OrderedList<AttendanceData> gridDataList = AttendanceManager.Shared.OrderedDataList;

		int currentPos = 0;
		for(int i = 0 ; i < _lineSize ; i ++)
		{
			for(int j = 0 ; j < _rowSize ; j++)
			{
				// break leaves only the inner loop; later rows break at once because currentPos
				// stays at _totalCnt. With 7 per row, 5 rows and _totalCnt 30, the last row gets
				// only 2 cells.
				if(currentPos == _totalCnt)
				{
					break;					
				}
				GameObject newGrid = GameObject.Instantiate(_Grid) as GameObject;
				newGrid.transform.parent = _gridRoot;
				// Columns step right by _rowGap and rows step down by _lineGap, at a fixed z of
				// -10.
				newGrid.transform.localPosition = new Vector3(_rowGap * j, -_lineGap * i, -10);
				AttendanceGrid ggg = newGrid.GetComponent<AttendanceGrid>();
				// gridDataList is indexed up to the last created cell, so it needs that many
				// entries. With cumulatedday 3, cells 0 and 1 get (true, false), cell 2 gets
				// (false, true) and the rest (false, false). A value of 0 marks no cell as today.
				if(currentPos < cumulatedday -1)
				{
					ggg.Set(gridDataList[currentPos], true, false);
				}
				else if(currentPos ==cumulatedday-1)
				{
					ggg.Set(gridDataList[currentPos], false, true);
				}
				else
				{
					ggg.Set(gridDataList[currentPos], false, false);	
				}
				currentPos++;
			}
		}
	}

	/// <summary>
	/// Chains three labels left to right, treating each label's local x as its left edge. Each next
	/// x is the previous label's x plus its measured width plus 6.
	/// </summary>
	void AlignTextX()
	{
		float addvar = 6f;
		float prevx = _kTEXT_ATTENDANCE.transform.localPosition.x + _kTEXT_ATTENDANCE.GetEstimatedMeshBoundsForString(_kTEXT_ATTENDANCE.text).size.x;
		_textAttencanceDay.transform.SetLocalX(prevx + addvar);
		prevx = _textAttencanceDay.transform.localPosition.x + _textAttencanceDay.GetEstimatedMeshBoundsForString(_textAttencanceDay.text).size.x;
		_kTEXT_ATTENDANCE_DAY.transform.SetLocalX(prevx + addvar);
	}
}
