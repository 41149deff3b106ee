/*
 * Renders one level-up reward row: the level condition, either a single reward or a list of
 * rewards, and an on or off state with an optional check animation. The first Set overload lays
 * out a whole definition, using the single layer for exactly one reward and stacking one list-info
 * instance per reward otherwise. The second shows one reward of a definition through the list
 * layer with a single list-info instance. A hero reward creates a village unit once, and later
 * calls only swap its definition; SetState drives the visuals, and DeleteAniCompleteDelegate drops
 * the callback it may leave.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class LevelUpRewardItem : MonoBehaviour
{
	public enum STATE
	{
		ON,
		OFF
	}

	private const string			_kBG_SPR_FILENAME_OFF_STATE = "ui_color_01_05";
	private const string			_kBG_SPR_FILENAME_ON_STATE = "ui_color_01_10";
	private const string			_kLIGHT_SPR_FILENAME_OFF_STATE = "ui_item_light_01";
	private const string			_kLIGHT_SPR_FILENAME_ON_STATE = "ui_item_light_04";

	            public const string	_kCHECK_ANI_CLIP_NAME = "ui_pop_dailyreward";
	            /// <summary>
	            /// Vertical step between stacked list-info instances in the multi-reward layout.
	            /// </summary>
	            public const float	_kREWARD_LIST_INFO_MARGIN_Y = 30f;

	private	NoviceSupportRewardDefinition	_definition;

	[SerializeField]
	private tk2dSlicedSprite			_sprBG;
	[SerializeField]
	private tk2dSprite					_sprLight;
	[SerializeField]
	private tk2dSpriteAnimator			_sprChecked;
	[SerializeField]
	private tk2dTextMesh				_txtName;
	[SerializeField]
	private tk2dTextMesh				_txtCondition;
	[SerializeField]
	private tk2dTextBoxStyleData		_offStyle;
	[SerializeField]
	private tk2dTextBoxStyleData		_onStyle;
	// single item layer
	[SerializeField]
	private GameObject					_tmSingle;
	[SerializeField]
	private tk2dSprite					_sprImage;
	[SerializeField]
	private GameObject					_layerDescription;
	[SerializeField]
	private tk2dTextMesh				_txtDescription;
	[SerializeField]
	private GameObject					_layerGrade;
	[SerializeField]
	private StarSetting					_starSetting;
	[SerializeField]
	private tk2dSprite					_sprClass;
	// multiple item layer
	[SerializeField]
	private GameObject					_tmList;
	[SerializeField]
	private GameObject					_prefabRewardListInfo;
	private	List<LevelUpRewardListInfo>	_rewardListInfos;

	/// <summary>
	/// Hero model shared by both Set overloads; it is created for the first hero reward and reused
	/// after that.
	/// </summary>
	private VillageUnit					_unit;

	private STATE						_state;



	public NoviceSupportRewardDefinition	Definition
	{
		get
		{
			return _definition;
		}
	}



	public void	Set(NoviceSupportRewardDefinition definition)
	{
		_definition = definition;

		_txtCondition.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOVICE_SUPPORT_WHEN_REACH"), definition.RewardReachLevel);


		// Exactly one reward uses the single layer; zero or several rewards go to the list branch,
		// where zero builds no rows and sets the name to null.
		if( definition.RewardList.Count == 1 )
		{
			NoviceSupportRewardDefinition.RewardInfo	rewardInfo = definition.RewardList[0];


			// single
			_tmSingle.SetActive(true);


			// Only hero and experience-buff rewards fill the single layer; any other type only
			// activates it.
			if( rewardInfo._type == MailData.EITEM_TYPE.ITEM_HERO )
			{
				// 영웅과 무기를 동시에 보상받는 않는 경우임.
				// 영웅만 단독으로 보상받는 경우임.

				_layerGrade.SetActive(true);
				_sprImage.gameObject.SetActive(false);
				_sprClass.gameObject.SetActive(true);

				BattleCharacterDefinition	defHero = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(rewardInfo._value);


				_txtName.text = TextLocaleDefinition.GetCurrentLocaleText(defHero.name);

				DashExtension.ChangeClassLabelByClass(_sprClass, defHero.battleClass.unitClassType);

				_starSetting.SetStar(defHero.grade, StarSetting.Anchor.Center);

				// The first hero spawns a unit at the layer's origin; later calls keep that unit
				// and change only its character definition.
				if( _unit == null )
					_unit = VillageUnit.New(defHero, null, _tmSingle.transform, Vector3.zero);
				else
					_unit.CharDefinition = defHero;

				// When the bye animation completes, the unit's movement is paused.
				_unit.Fbx.Play(_unit.GetByeAnimation(),
								delegate(object o)
								{
									_unit.PauseMove();
								}
				);
			}
			else if( rewardInfo._type == MailData.EITEM_TYPE.ITEM_EXP_BUFF )
			{
				_layerDescription.SetActive(true);
				_sprImage.SetSprite("ui_item_milk_a");

				// The reward value fills both the name pattern and the description pattern.
				_txtName.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOVICE_REWARD_ITEM_EXP_BUFF"), rewardInfo._value);
				_txtDescription.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOVICE_REWARD_ITEM_EXP_BUFF_DESC"), rewardInfo._value);
			}
		}
		else
		{
			// multiple
			_tmList.SetActive(true);


			string	strNameConclusion = null;

			for( int i = 0; i < definition.RewardList.Count; i++ )
			{
				GameObject	goRewardListInfo = Instantiate(_prefabRewardListInfo) as GameObject;
				goRewardListInfo.transform.parent = _tmList.transform;
				// Rows stack by index at y 0, 30 and 60 for three rewards, each at z -0.1.
				goRewardListInfo.transform.localPosition = new Vector3(0f, (i * _kREWARD_LIST_INFO_MARGIN_Y), -0.1f);

				LevelUpRewardListInfo levelUpRewardListInfo = goRewardListInfo.GetComponent<LevelUpRewardListInfo>();
				levelUpRewardListInfo.Set(definition.RewardList[i]);


				// The separator is added before each reward once any text exists, but only bread
				// and gold rewards append a name.
				if( !string.IsNullOrEmpty(strNameConclusion) )
					strNameConclusion += " & ";

				if( definition.RewardList[i]._type == MailData.EITEM_TYPE.ITEM_BREAD )
				{
					BreadDefinition	defBread = LocalDatabase.Shared.GetDefinition<BreadDefinition>(definition.RewardList[i]._value);

					strNameConclusion += TextLocaleDefinition.GetCurrentLocaleText(defBread.name);
				}
				else if( definition.RewardList[i]._type == MailData.EITEM_TYPE.ITEM_GOLD )
				{
					strNameConclusion += TextLocaleDefinition.GetCurrentLocaleText("TEXT_GOLD");
				}
			}


			_txtName.text = strNameConclusion;
		}
	}

	public void	Set(NoviceSupportRewardDefinition definition, NoviceSupportRewardDefinition.RewardInfo rewardInfo)
	{
		_definition = definition;

		_txtCondition.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOVICE_SUPPORT_WHEN_REACH"), definition.RewardReachLevel);


		// The name comes straight from the reward's own text key, not from a looked-up definition.
		_txtName.text = TextLocaleDefinition.GetCurrentLocaleText(rewardInfo._name);


		// multiple
		_tmList.SetActive(true);


		// A known icon name wins; a null name falls back to the per-type handling below.
		string	strFileName = GetImageFileName(rewardInfo);

		if( string.IsNullOrEmpty(strFileName) )
		{
			// Only bread, hero and weapon have fallbacks; other types without an icon leave the
			// sprite as it was.
			if( rewardInfo._type == MailData.EITEM_TYPE.ITEM_BREAD )
			{
				BreadDefinition	defBread = LocalDatabase.Shared.GetDefinition<BreadDefinition>(rewardInfo._value);

				_sprImage.SetSprite(LobbyUIManager.Shared.allBreadCollection, defBread.textureName);
				// Bread textures come from the shared bread collection and are drawn at triple
				// scale.
				_sprImage.scale = new Vector3(3f, 3f, 1f);
			}
			else if( rewardInfo._type == MailData.EITEM_TYPE.ITEM_HERO )
			{
				BattleCharacterDefinition	defHero = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(rewardInfo._value);

				_sprImage.gameObject.SetActive(false);
				_sprClass.gameObject.SetActive(true);
				DashExtension.ChangeClassLabelByClass(_sprClass, defHero.battleClass.unitClassType);

				// The hero unit sits at local y 50 inside the list layer; as in the other
				// overload, it is created once and then reused.
				if(_unit == null) _unit = VillageUnit.New(defHero, null, _tmList.transform, new Vector3(0, 50, 0));
				else _unit.CharDefinition = defHero;


				_unit.Fbx.Play(_unit.GetByeAnimation(), delegate(object o) { _unit.PauseMove(); });
			}
			else if( rewardInfo._type == MailData.EITEM_TYPE.ITEM_WEAPON )
			{
				BattleWeaponDefinition	defWeapon = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(rewardInfo._value);

				EtcUtils.SetWeapon(_sprImage, defWeapon, new Vector3(0f, 0f, -0.1f));
			}
		}
		else
		{
			// 스프라이트의 호칭이 길면 잘림이 발생하는 현상이 있음.
			// 가급적이면 많이 짧게 입력해줄 것.
			_sprImage.SetSprite(strFileName);
		}




		// One list-info instance sits at the layer origin and is filled through Set2 with this
		// single reward.
		GameObject	goRewardListInfo = Instantiate(_prefabRewardListInfo) as GameObject;
		goRewardListInfo.transform.parent = _tmList.transform;
		goRewardListInfo.transform.localPosition = new Vector3(0, 0, -0.1f);

		LevelUpRewardListInfo	levelUpRewardListInfo = goRewardListInfo.GetComponent<LevelUpRewardListInfo>();
		levelUpRewardListInfo.Set2(rewardInfo);
	}

	private string	GetImageFileName(NoviceSupportRewardDefinition.RewardInfo rewardInfo)
	{
		// Maps a reward type to a fixed icon sprite name, returning null for every other type,
		// listed or not, such as bread, hero, weapon and crystal.
		string	fileName = null;

		if( rewardInfo._type == MailData.EITEM_TYPE.ITEM_BREAD )
		{
		}
		else if( rewardInfo._type == MailData.EITEM_TYPE.ITEM_CRYSTAL )
		{
		}
		else if( rewardInfo._type == MailData.EITEM_TYPE.ITEM_DUNGEONKEY )
		{
			fileName = "ui_item_common_key_01";
		}
		else if( rewardInfo._type == MailData.EITEM_TYPE.ITEM_EXP_BUFF )
		{
			fileName = "ui_item_milk_b";
		}
		else if( rewardInfo._type == MailData.EITEM_TYPE.ITEM_GACHA_HERO )
		{
			fileName = "ui_item_scroll_03";
		}
		else if( rewardInfo._type == MailData.EITEM_TYPE.ITEM_GACHA_WEAPON )
		{
			fileName = "ui_item_common_weapon_01";
		}
		else if( rewardInfo._type == MailData.EITEM_TYPE.ITEM_GOLD )
		{
			fileName = "ui_item_gold_c";
		}
		else if( rewardInfo._type == MailData.EITEM_TYPE.ITEM_HEART )
		{
			fileName = "ui_item_heart_b";
		}
		else if( rewardInfo._type == MailData.EITEM_TYPE.ITEM_HERO )
		{
		}
		else if( rewardInfo._type == MailData.EITEM_TYPE.ITEM_HONOR )
		{
			fileName = "ui_item_common_fame_01";
		}
		else if( rewardInfo._type == MailData.EITEM_TYPE.ITEM_IRON )
		{
		}
		else if( rewardInfo._type == MailData.EITEM_TYPE.ITEM_JEWEL )	// 보석
		{
			fileName = "ui_item_jewel_b";
		}
		else if( rewardInfo._type == MailData.EITEM_TYPE.ITEM_PIECE )
		{
		}
		else if( rewardInfo._type == MailData.EITEM_TYPE.ITEM_POINT_BUFF )
		{
		}
		else if( rewardInfo._type == MailData.EITEM_TYPE.ITEM_POWDER )
		{
		}
		else if( rewardInfo._type == MailData.EITEM_TYPE.ITEM_RANDOMBOX )
		{
		}
		else if( rewardInfo._type == MailData.EITEM_TYPE.ITEM_TICKET )
		{
			fileName = "ui_item_common_ticket_01";
		}
		else if( rewardInfo._type == MailData.EITEM_TYPE.ITEM_WEAPON )
		{
		}
		else if( rewardInfo._type == MailData.EITEM_TYPE.ITEM_WEAPON_RESET_COUPON )
		{
		}


		return fileName;
	}



	/// <summary>
	/// OFF always hides the check mark; ON shows it, and only when playCheckAni is set does it play
	/// the clip and install the completion callback.
	/// </summary>
	public void	SetState(STATE state, bool playCheckAni = false, Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> OnAniComplete = null)
	{
		_state = state;


		if( _state == STATE.OFF )
		{
			_sprBG.SetSprite(_kBG_SPR_FILENAME_OFF_STATE);


			// The light sprite is optional, so rows without one still switch state.
			if( _sprLight != null )
				_sprLight.SetSprite(_kLIGHT_SPR_FILENAME_OFF_STATE);


			// The condition text swaps its whole style data between the off and on presets.
			_txtCondition.GetComponent<tk2dTextBoxHelper>().StyleData = _offStyle;


			_sprChecked.gameObject.SetActive(false);
		}
		else if( _state == STATE.ON )
		{
			_sprBG.SetSprite(_kBG_SPR_FILENAME_ON_STATE);


			if( _sprLight != null )
				_sprLight.SetSprite(_kLIGHT_SPR_FILENAME_ON_STATE);


			_txtCondition.GetComponent<tk2dTextBoxHelper>().StyleData = _onStyle;


			_sprChecked.gameObject.SetActive(true);


			if( playCheckAni )
			{
				_sprChecked.Play(_kCHECK_ANI_CLIP_NAME);
				// The callback stays assigned after it fires, and an ON call without playCheckAni
				// leaves an earlier callback in place until DeleteAniCompleteDelegate clears it.
				_sprChecked.AnimationCompleted = OnAniComplete;
			}
		}
	}

	public void	DeleteAniCompleteDelegate()
	{
		_sprChecked.AnimationCompleted = null;
	}
}
