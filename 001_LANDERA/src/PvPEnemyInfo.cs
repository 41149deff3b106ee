/*
 * One opponent entry in the PvP match list. Set fills league, name, win count and VIP level from a
 * PvPEnemyData, then picks one of three refresh-button states from the VIP reset benefit.
 * Selecting its toggle builds the enemy's unit models and tells the owning PvPMeta; Clear destroys
 * those models and hides the entry. The refresh buttons open message boxes, and only the unlocked
 * one forwards a refresh request to the owner after confirmation.
 */
using UnityEngine;


public class PvPEnemyInfo : MonoBehaviour
{
	#region Inspector
	[SerializeField]
	private PvPLeague _league;
	[SerializeField]
	private tk2dTextMesh _numOfWin;
	[SerializeField]
	private DynamicText _name;
	[SerializeField]
	private GameObject _goVip;
	[SerializeField]
	private tk2dTextMesh _vipLevel;
	[SerializeField]
	private GameObject _on;
	[SerializeField]
	private GameObject _off;

	[SerializeField]
	private PvPMeta _owner;
	[SerializeField]
	private PvPUnit _units;

	[SerializeField]
	private tk2dUIToggleButton _toggle;

	[SerializeField]
	private GameObject _goRefreshBtn;
	[SerializeField]
	private GameObject _goRefreshBtnLock;
	[SerializeField]
	private GameObject _goRefreshBtnMaxLock;

	#endregion

	#region Member Variable

	private int _resetCount;
	private PvPEnemyData _info;
	#endregion

	void Awake()
	{
		// Starts hidden; Clear hides it again.
		gameObject.SetActive(false);
	}

	#region Member Function
	public void Set(PvPEnemyData info)
	{
		_info = info;

		_league.Set(_info.League);
		_name.Text = _info.Name;
		_numOfWin.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPSTAT_WIN"), _info.Win);

		if (GlobalSettingData.Shared.IsVIPOn)
		{
			_goVip.SetActive(true);
			_vipLevel.text = _info.VipLevel.ToString();
		}
		else
		{
			_goVip.SetActive(false);
		}

		//VIP 리셋 업데이트
		if (GlobalSettingData.Shared.IsVIPOn)
		{
			// Reset allowance from the current VIP level's PVP_USER_RESET benefit, 0 when the
			// benefit is absent; int.Parse throws if its text is not an integer.
			_resetCount = 0;

			object value;
			if (VIPDefinition.CurrentVIP.GetBenefit(VIP_BENEFIT_TYPE.PVP_USER_RESET, out value))
			{
				_resetCount = int.Parse(value.ToString());
			}
			
			// No allowance shows the lock, an allowance above PlayerInfo.Shared.vipPVPCount shows
			// the working button, anything else the max lock; with 3 allowed, a count of 2 gives
			// the button and 3 the max lock.
			if (_resetCount <= 0)
			{
				_goRefreshBtn.SetActive(false);
				_goRefreshBtnLock.SetActive(true);
				_goRefreshBtnMaxLock.SetActive(false);
			}
			else if (_resetCount > PlayerInfo.Shared.vipPVPCount)
			{
				_goRefreshBtn.SetActive(true);
				_goRefreshBtnLock.SetActive(false);
				_goRefreshBtnMaxLock.SetActive(false);
			}
			else
			{
				_goRefreshBtn.SetActive(false);
				_goRefreshBtnLock.SetActive(false);
				_goRefreshBtnMaxLock.SetActive(true);
			}
		}
		else
		{
			// Without VIP only the main button is hidden; the two lock objects keep whatever state
			// they had.
			_goRefreshBtn.SetActive(false);
		}
	}
	#endregion

	#region Event Method
	public void OnSelect()
	{
		// Acts only while the toggle is on and data has been set.
		if (_info == null || _toggle.IsOn == false)
			return;

		_units.CreateEnemyUnits(_info.Party, _info.SisterID);
		_owner.OnEnemySelect(_info);

	}

	public void Clear()
	{
		_units.DestroyEnemyUnits();

		gameObject.SetActive(false);
	}

	public void OnRefreshEnemy()
	{
		// OK_CANCEL box whose confirm calls RequestRefresh; the count line shows vipPVPCount
		// against _resetCount.
		ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_VIP_PVP_USER_RESET"),
			string.Format("{0}\n\n{1}", TextLocaleDefinition.GetCurrentLocaleText("TEXT_VIP_PVP_USER_RESET_DESC"),
			(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_VIP_PVP_USER_RESET_CNT"), PlayerInfo.Shared.vipPVPCount, _resetCount))),
			TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"),
			TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
			SimpleMessageBoxPopup.Style.OK_CANCEL,
			RequestRefresh);
	}

	private void RequestRefresh()
	{
		_owner.RequestRefreshEnemyInfo(_info);
	}

	public void OnRefreshEnemy_Lock()
	{
		// The two lock boxes pass no callback, so nothing is forwarded to the owner.
		ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_VIP_PVP_USER_RESET"),
			TextLocaleDefinition.GetCurrentLocaleText("TEXT_VIP_PVP_USER_RESET_UNLOCK"),
			TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"),
			TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
			SimpleMessageBoxPopup.Style.CONFIRM);
	}

	public void OnRefreshEnemy_MaxLock()
	{
		ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_VIP_PVP_USER_RESET"),
			string.Format("{0}\n\n{1}", TextLocaleDefinition.GetCurrentLocaleText("TEXT_VIP_PVP_USER_RESET_OVER"),
			(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_VIP_PVP_USER_RESET_CNT"), PlayerInfo.Shared.vipPVPCount, _resetCount))),
			TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"),
			TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
			SimpleMessageBoxPopup.Style.CONFIRM);
	}

	#endregion
}
