/*
 * Shows one dungeon or raid entry in a scrolling list and keeps its open or locked look current.
 * Init stores the data, sets the title, runs Refresh, fills the banned-class row and decides
 * whether the play button is usable. After that, Update calls Refresh every frame, so the
 * countdowns tick and an expired entry drops out of PlayerDungeonData and turns locked. The State
 * setter reads _data for its images, so Init must run before any Refresh. Unsealing goes through
 * OnReady, a confirm popup and OnConfirm, whose server request refreshes the view on success.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Hashtable = System.Collections.Hashtable;
using Toast;

public class DungeonView : MonoBehaviour
{
	/// <summary>
	/// NONE is the default of _state, so the first State assignment from Refresh always differs
	/// from it and applies the layer setup.
	/// </summary>
	public enum ESTATE
	{
		NONE = 0,
		LOCKED,
		CLOSED,
		OPEN
	}
	
	[SerializeField]
	private tk2dTextMesh 	_titleText;
	[SerializeField]
	private GameObject 		_locked;
	[SerializeField]
	private GameObject 		_disableLayer;
	[SerializeField]
	private GameObject		_playLayer;
	[SerializeField]
	private tk2dTextMesh	_remainTime;
	[SerializeField]
	private tk2dTextMesh	_remainDays;
	[SerializeField]
	private tk2dTextMesh	_lockTime;
	[SerializeField]
	private tk2dTextMesh	_lockDays;
	[SerializeField]
	private List<tk2dSprite>	_classIcons;
	[SerializeField]
	private List<GameObject>	_goIcons;
	[SerializeField]
	private Transform			_trAnchor;
	[SerializeField]
	private tk2dTextMesh		_txtBanned;
	[SerializeField]
	private GameObject			_goNoBanned;
	[SerializeField]
	private GameObject			_playButton;
	[SerializeField]
	private GameObject			_playButtonLock;
	[SerializeField]
	private GameObject						_comics;
	
	private ESTATE				_state;
	private DungeonData         _data;
	
	
	ESTATE State
	{
		get{ return _state; }
		set
		{
			// Returning on an unchanged value keeps the per-frame Refresh from toggling layers and
			// reloading the texture every frame.
			if(_state == value)
				return;

			_state = value;
			switch(_state)
			{
			// LOCKED and CLOSED share the closed picture, and only LOCKED shows the disabled layer
			// and lock marker; Refresh sets only OPEN or LOCKED.
			case ESTATE.LOCKED:
                _playLayer.SetActive(false);
                _disableLayer.SetActive(true);
				_locked.SetActive(true);
				SetImage(_data.DungeonCloseImg);
				break;

			case ESTATE.CLOSED:
				_playLayer.SetActive(false);
				_disableLayer.SetActive(false);
				_locked.SetActive(false);
				SetImage(_data.DungeonCloseImg);
				break;

			case ESTATE.OPEN:
				_disableLayer.SetActive(false);
				_locked.SetActive(false);
                _playLayer.SetActive(true);
				SetImage(_data.DungeonOpenImg);
				break;
			}
		}
	}
    
    [SerializeField]
    private tk2dSpriteFromTexture image;

    /// <summary>
    /// The popup is closed for any result, and only OK sends dungeon_unseal with the player id
    /// parameters plus this dungeon's ID. On success Refresh runs at once instead of waiting for
    /// the next frame; a failed request leaves the view unchanged.
    /// </summary>
    public void OnConfirm(Popup p, PopupResult result)
	{
		p.Exit();

		switch(result)
		{
		case PopupResult.OK:
			Hashtable ht = NetHelper.PlayerIdParam;
			ht["dungeon"] = _data.ID;
			NetCommunicator.NewRequest("dungeon_unseal", ht, "dungeon_unseal"
				, null, res => 
				{
					if(res.IsSucceed)
					{
						Refresh();
					}
				}).Call(true);
			break;
		
		case PopupResult.CANCEL:
			break;
		}
	}
	/// <summary>
	/// With no dungeon keys, only the notice from CheckGoToBattle appears; otherwise an OK/Cancel
	/// popup opens with its close event routed to OnConfirm.
	/// </summary>
	private void OnReady()
	{
		if(!CheckGoToBattle()) return; 

		SimpleMessageBoxPopup simple = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage, true).GetComponent<SimpleMessageBoxPopup>();
		simple.MessageStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEON_UNSEAL_DESC");
		simple.TitleStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEON_UNSEAL_TITLE");
		simple.OnClose += OnConfirm;
		simple.CurrentStyle = SimpleMessageBoxPopup.Style.OK_CANCEL;
	}

	/// <summary>
	/// Zero or fewer dungeon keys shows a notice and returns false; one or more passes.
	/// </summary>
	private bool CheckGoToBattle()
	{
		if( PlayerInfo.Shared.DungeonKeys <= 0 )
		{
			ServerError.CreateErrorPopup( TextLocaleDefinition.GetCurrentLocaleText( "TEXT_NODUNGEONKEY_TITLE" ),
				TextLocaleDefinition.GetCurrentLocaleText( "TEXT_NODUNGEONKEY_DESC" ),
				TextLocaleDefinition.GetCurrentLocaleText( "TEXT_BUTTON_CHECK_LONG" ),
				TextLocaleDefinition.GetCurrentLocaleText( "TEXT_BUTTON_CANCEL_LONG" ),
				SimpleMessageBoxPopup.Style.CONFIRM, ServerError.ErrorHandler.None, ServerError.ErrorHandler.None);
			return false;
		}
		return true;
	}
	/// <summary>
	/// For the MANACAR raid, a cutscene not yet recorded as seen is forced first and the select
	/// popup opens from its callback. If the cutscene was seen or TryPlay_Force returns false, the
	/// popup opens directly, so each path opens it once.
	/// </summary>
	private void OnPlay()
	{
		if( _data.ID == "DUNGEON_RAID_MANACAR" )
		{
			string id = ECUTSCENE_ON_TRIGGER_IDS.SQ_MANACAR_WORLD_1.ToString();
			if( !PlayerCutsceneData.Contains( id ) )
			{
				if( CutsceneManager.Inst.TryPlay_Force( id, new VoidDelegate(() =>
	        	{
					OpenDungeonSelectUI();
				}), false, false ) )
				{
					return;
				}
			}
		}
		OpenDungeonSelectUI();
	}

	private void OpenDungeonSelectUI()
	{
		DungeonSelectUI dungeonSelectUI = PopupUIManager.Shared.CreatePopup(PopupType.DungeonSelect, false).GetComponent<DungeonSelectUI>();
		dungeonSelectUI.Set(LocalDatabase.Shared.GetDefinition<ChapterDefinition>(_data.ID));
	}

	void Update()
	{
		Refresh();
	}


	/// <summary>
	/// Returns true when the dungeon is open right now; _data must be set before Refresh because
	/// State reads the image names from it.
	/// </summary>
	public bool Init(DungeonData dd)
	{
		_data = dd;

		var titleRes = LocalDatabase.Shared.GetDefinition<ChapterDefinition>(_data.ID).Name;
		_titleText.text = TextLocaleDefinition.GetCurrentLocaleText(titleRes);

		var result = Refresh();

		SetBannedList();

		CheckUnlock();

		return result;
	}

	/// <summary>
	/// Same steps as the DungeonData overload, and the assignment to _data means RaidListData is a
	/// DungeonData. The comics object is switched on here for any ID containing MANACAR and never
	/// switched off.
	/// </summary>
	public bool Init(RaidListData dd)
	{
		_data = dd;
		
		var titleRes = LocalDatabase.Shared.GetDefinition<ChapterDefinition>(_data.ID).Name;
		_titleText.text = TextLocaleDefinition.GetCurrentLocaleText(titleRes);

		if( _data.ID.Contains( "MANACAR" ) )
		{
			_comics.SetActive( true );
		}
		
		var result = Refresh();
		
		SetBannedList();
		
		CheckUnlock();
		
		return result;
	}

	/// <summary>
	/// Finds the first stage of this chapter and lays out its banned class icons centred under
	/// _trAnchor.
	/// </summary>
	private void SetBannedList()
	{
		StageDefinition targetStageDef = null;

		//디비에 저장된 스테이지 리스트에 해당 레이드의 스테이지가 없으면 디비에 저장된 전체 스테이지 리스트에서 1개 가져옴
		foreach (var stageDef in LocalDatabase.Shared.GetDefinitionsWithoutCache<StageDefinition>())
		{
			if (stageDef.ChapterID == _data.ID)
			{
				targetStageDef = stageDef;
				break;
			}
		}

		// Fallback: raw records are scanned by their chapter_id field, the first match is built
		// through the record cache, and that record is then removed from the records collection
		// under the definition's key name, after the loop has stopped enumerating its values.
		if (targetStageDef == null)
		{
			var stageDefRecords = LocalDatabase.Shared.GetDefinitionRecords(typeof(StageDefinition));
			if (stageDefRecords != null && 0 < stageDefRecords.Count)
			{
				string stageDefChapterID = null;
				var removeList = new List<string>();

				foreach (var stageDefRecord in stageDefRecords.Values)
				{
					stageDefChapterID = stageDefRecord.GetString("chapter_id");
					if (stageDefChapterID == _data.ID)
					{
						var stageDef = LocalDatabase.Shared.GetDefinitionFromRecordCache<StageDefinition>(stageDefRecord);
						targetStageDef = stageDef;
						removeList.Add(stageDef.GetDefinitionKeyName());
						break;
					}
				}
				for (int i = 0; i < removeList.Count; i++)
					stageDefRecords.Remove(removeList[i]);
			}
		}

		// Finding no stage and finding a stage with no banned classes both show the no-banned
		// label instead of the icon row.
		if (targetStageDef == null || targetStageDef.BannedClasses.Count == 0)
		{
			_trAnchor.gameObject.SetActive(false);
			_goNoBanned.gameObject.SetActive(true);
		}
		else
		{
			_trAnchor.gameObject.SetActive(true);
			_goNoBanned.gameObject.SetActive(false);
			// Banned class i fills icon slot i, so both icon lists need at least as many entries
			// as there are banned classes; slots past that count keep their prefab state.
			for (int i = 0; i < targetStageDef.BannedClasses.Count; i++)
			{
				_goIcons[i].SetActive(true);
				_classIcons[i].ChangeClassLabelByClass(targetStageDef.BannedClasses[i]);
			}



			// Icons are 21 units wide with 3-unit gaps, and the label sits 8 units after them: for
			// 2 banned classes, 2*21 + 1*3 + 8 = 53, so the label goes to x = 53.
			float deltaPosX = targetStageDef.BannedClasses.Count * 21f + (targetStageDef.BannedClasses.Count - 1) * 3.0f + 8.0f;

			_txtBanned.transform.SetLocalX(deltaPosX);
			var size = _txtBanned.GetEstimatedMeshBoundsForString(_txtBanned.text);

			// Adding half the label's estimated width and moving the anchor left by half the total
			// centres icons and label together. With an extents x of 20 the total is 73, and the
			// anchor moves by -36.5 from its current local x.
			deltaPosX += size.extents.x;
			_trAnchor.AddLocalX(-deltaPosX/2.0f);

			
		}
	}
	/// <summary>
	/// Sets State to OPEN when PlayerDungeonData holds this ID and to LOCKED otherwise, returning
	/// true only for OPEN. Types other than WEEKDAY and NORMAL change no text but still get a
	/// state.
	/// </summary>
	private bool Refresh()
	{
		if (PlayerDungeonData.ContainsKey(_data.ID))
		{
			if( _data.Type == EDUNGEON_TYPE.WEEKDAY )
			{
				// A positive count shows as days left: 6 gets the no-condition text, and any other
				// value is shown plus one, so 2 appears as 3.
				int days = _data.DaysOnWeekday();
				if( days > 0 )
				{
					if( days == 6 )
					{
						_remainDays.gameObject.SetActive( true );
						_remainTime.gameObject.SetActive( false );
        				_remainDays.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEON_CONDITION_NONE");
					}
					else
					{
						_remainDays.gameObject.SetActive( true );
						_remainTime.gameObject.SetActive( false );
		        		_remainDays.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEON_INFO_REMAIN_DAYS"),
					                                 days+1);
					}
				}
				else
				{
					// Time to the next UTC midnight: at 21:30:15 UTC, done is the next day at
					// 00:00:00 and the text shows 02:29:45.
					DateTime done = DateTime.UtcNow.AddDays(1);
					done = done.Add(-done.TimeOfDay); //자정;
					TimeSpan remainTime = done-DateTime.UtcNow;
					// A day that is no longer an open weekday, or zero or negative time, means the
					// open period has ended. The entry is dropped and the view redraws as locked.
					if( days < 0 || remainTime.Ticks <= 0 )
					{
						PlayerDungeonData.RemoveKey(_data.ID);
						Refresh();
						return false;
					}
					
					_remainDays.gameObject.SetActive( false );
					_remainTime.gameObject.SetActive( true );
					_remainTime.text = string.Format("{0:00}:{1:00}:{2:00}", remainTime.Hours, remainTime.Minutes, remainTime.Seconds);
				}
			}
			else if( _data.Type == EDUNGEON_TYPE.NORMAL )
			{
				// TimeSpan.Days truncates, so 1 day and 23 hours shows as 1 day; below one day the
				// HH:MM:SS countdown takes over.
				TimeSpan remainTime = _data.DoneDate-DateTime.UtcNow;
				if( remainTime.Days > 0 )
				{
					_remainDays.gameObject.SetActive( true );
					_remainTime.gameObject.SetActive( false );
	        		_remainDays.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEON_INFO_REMAIN_DAYS"),
				                                 remainTime.Days);
				}
				else if( remainTime.Ticks > 0 )
				{
					_remainDays.gameObject.SetActive( false );
					_remainTime.gameObject.SetActive( true );
	        		_remainTime.text = string.Format("{0:00}:{1:00}:{2:00}", remainTime.Hours, remainTime.Minutes, remainTime.Seconds);
				}
				else
				{
					PlayerDungeonData.RemoveKey(_data.ID);
					Refresh();
					return false;
				}
			}

			State = ESTATE.OPEN;
		}
		else
		{
			if( _data.Type == EDUNGEON_TYPE.WEEKDAY )
			{
				// The sign is flipped, so a negative DaysOnWeekday becomes a wait in days: -3
				// becomes 3, shown as 4. A raw value of zero or above falls to the midnight
				// countdown.
				int days = -_data.DaysOnWeekday();
				if( days > 0 )
				{
					_lockDays.gameObject.SetActive( true );
					_lockTime.gameObject.SetActive( false );
	        		_lockDays.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEON_INFO_REQ_DAYS"),
				                                 days+1);
				}
				else
				{
					DateTime done = DateTime.UtcNow.AddDays(1);
					done = done.Add(-done.TimeOfDay); //자정;
					TimeSpan remainTime = done-DateTime.UtcNow;

					_lockDays.gameObject.SetActive( false );
					_lockTime.gameObject.SetActive( true );
	        		_lockTime.text = string.Format("{0:00}:{1:00}:{2:00}", remainTime.Hours, remainTime.Minutes, remainTime.Seconds);
				}
			}
			else if( _data.Type == EDUNGEON_TYPE.NORMAL )
			{
				// Counts down to StartDate: whole days while more than a day is left, then
				// HH:MM:SS, and the fixed text NO DATA once the start has passed with no entry.
				TimeSpan remainTime = _data.StartDate-DateTime.UtcNow;
				if( remainTime.Ticks > 0 )
				{
					if( remainTime.Days > 0 )
					{
						_lockDays.gameObject.SetActive( true );
						_lockTime.gameObject.SetActive( false );
		        		_lockDays.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEON_INFO_REQ_DAYS"),
					                                 remainTime.Days);	
					}
					else
					{
						_lockDays.gameObject.SetActive( false );
						_lockTime.gameObject.SetActive( true );
		        		_lockTime.text = string.Format("{0:00}:{1:00}:{2:00}", remainTime.Hours, remainTime.Minutes, remainTime.Seconds);
					}
				}
				else
				{
					_lockDays.gameObject.SetActive( true );
					_lockTime.gameObject.SetActive( false );
	        		_lockDays.text = "NO DATA";
				}
			}

			State = ESTATE.LOCKED;
		}

		if(State == ESTATE.OPEN)
			return true;
		else
			return false;
	}
	
	/// <summary>
	/// The renderer is hidden first, so a texture missing under the Dungeon resource path leaves
	/// nothing shown. A found texture is applied at one pixel per meter, and the sprite is rebuilt
	/// so the new size takes effect.
	/// </summary>
	void SetImage(string textureName)
	{
        image.renderer.enabled = false;

		object objImage = LANDERA.Resources.Load(string.Format("{0}/{1}", UBundleManager.EBUNDLE_TYPE.Dungeon, textureName));
		if(null != objImage)
		{
            image.renderer.enabled = true;
            image.texture = (Texture2D)objImage;
            image.spriteCollectionSize.pixelsPerMeter = 1f;
            image.ForceBuild();
		}
	}
	
	/// <summary>
	/// Unloads the texture placed by SetImage and clears the reference, so the sprite no longer
	/// points at it.
	/// </summary>
	void OnDestroy()
    {
		StopCoroutine("Co_GetImage");
		if( image != null && image.texture != null )
		{
			Resources.UnloadAsset(image.texture);
			image.texture = null;
		}
    }
	/// <summary>
	/// Only the MANACAR raid can be locked, and it unlocks once stage-clear tracking holds all
	/// three listed story stages; other IDs unlock, null data stays locked. One of the two buttons
	/// ends up active.
	/// </summary>
	void CheckUnlock() {
		var isLock = true;
		if (_data != null) {
			if (_data.ID == "DUNGEON_RAID_MANACAR") {
				// 첫1회 1 : 보이드 : STAGE_DUNGEON_STORY_VOID_20
				// 첫1회 2 : 퓨리 : STAGE_DUNGEON_STORY_FURY_20
				// 첫1회 3 : 룬 : STAGE_DUNGEON_STORY_RUIN_20
				if (PlayerTrackingData.Get().PlayerTrackingList.ContainsKey(PlayerTrackingType.STAGE_CLEAR)) {
					var dicTracking = PlayerTrackingData.Get().PlayerTrackingList[PlayerTrackingType.STAGE_CLEAR];
					if (dicTracking.ContainsKey("STAGE_DUNGEON_STORY_VOID_20") && dicTracking.ContainsKey("STAGE_DUNGEON_STORY_FURY_20")
						&& dicTracking.ContainsKey("STAGE_DUNGEON_STORY_RUIN_20")) {
						isLock = false;
					}
				}
			} else {
				isLock = false;
			}
		}

		_playButton.SetActive(!isLock);
		_playButtonLock.SetActive(isLock);
	}
	/// <summary>
	/// Shows the lock explanation for MANACAR only; other IDs and null data do nothing.
	/// </summary>
	void OnPlayLock() {
		if (_data != null) {
			if (_data.ID == "DUNGEON_RAID_MANACAR") {
				ServerError.CreateErrorPopup( TextLocaleDefinition.GetCurrentLocaleText( "TEXT_LOCK_TITLE" ),
					TextLocaleDefinition.GetCurrentLocaleText( "TEXT_NOTYET_MANACAR" ),
					TextLocaleDefinition.GetCurrentLocaleText( "TEXT_BUTTON_CHECK_LONG" ),
					TextLocaleDefinition.GetCurrentLocaleText( "TEXT_BUTTON_CANCEL_LONG" ),
					SimpleMessageBoxPopup.Style.CONFIRM, ServerError.ErrorHandler.None, ServerError.ErrorHandler.None);
			}
		}
	}
}
