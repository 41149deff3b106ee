/*
 * Greys out or enables the lobby's feature buttons according to tutorial progress.
 * CheckUnlockContents asks CutsceneData whether each feature's lobby tutorial cutscene can be
 * skipped and assigns the answer to a write-only property. Each property tints its button, shows
 * or hides its shortcut object, and for some features creates or removes a lobby NPC through
 * NPCManager. The single live instance is exposed through Inst from Awake until OnDestroy, so
 * other code can request a re-check.
 */
using UnityEngine;

public class LobbyUnlockChecker : MonoBehaviour {
	[SerializeField] private tk2dUIButton_ChangeColor _friend;
	[SerializeField] private GameObject _friendBtn;

	[SerializeField] private tk2dUIButton_ChangeColor _shop;
	[SerializeField] private GameObject _shopBtn;

	[SerializeField] private tk2dUIButton_ChangeColor _sister;
	[SerializeField] private GameObject _sisterBtn;
	
	[SerializeField] private tk2dUIButton_ChangeColor _bakery;
	[SerializeField] private GameObject _bakeryBtn;
	
	[SerializeField] private tk2dUIButton_ChangeColor _forge;
	[SerializeField] private GameObject _forgeBtn;

	[SerializeField] private tk2dUIButton_ChangeColor _pvp;
	[SerializeField] private GameObject _pvpEffect;

	[SerializeField] private tk2dUIButton_ChangeColor _dungeon;
	[SerializeField] private GameObject _dungeonEffect;

	[SerializeField] private tk2dUIButton_Rune _rune;	
	[SerializeField] private GameObject _runeBtn;
	[SerializeField] private GameObject _runeBook;

	[SerializeField] private tk2dUIButton_ChangeColor _raid;
	[SerializeField] private tk2dUIButton_ChangeColor _practice;
	[SerializeField] private tk2dUIButton_ChangeColor _soul;
	[SerializeField] private tk2dUIButton_ChangeColor _secret;


	//device key에 대한 활성화여부
	[SerializeField] private GameObject _googlePlay;
	[SerializeField] private GameObject _gameCenter;


	/// <summary>
	/// Fully opaque white leaves the button's sprite colours unchanged; the disabled colour is an
	/// opaque mid grey with each channel at about 0.506.
	/// </summary>
	readonly Color _kENABLE_COLOR	= new Color(1f,1f,1f,1f);
	readonly Color _kDISABLE_COLOR	= new Color(0.5058824f,0.5058824f,0.5058824f,1f);


	/// <summary>
	/// Holds only the most recently awakened instance, and is null again once that instance is
	/// destroyed, so callers must check it before use.
	/// </summary>
	public static LobbyUnlockChecker Inst {get;private set;}

	void Awake()
	{
		Inst = this;
	}
	void OnDestroy()
	{
		Inst = null;
	}

	Color GetColor(bool enable)
	{
		return enable ? _kENABLE_COLOR : _kDISABLE_COLOR;
	}


	/// <summary>
	/// Each feature setter below follows the same pattern: change the button's up-state colour,
	/// then SendMessage("SetState") so the button's components reapply their colour. The new tint
	/// does not show until that message is handled.
	/// </summary>
	public bool OnFriend
	{
		set
		{ 
			if (_friend != null)
			{
				_friend.upStateColor = GetColor(value);
				_friend.SendMessage("SetState");
			}
			// The shortcut object is hidden, not just tinted, while the feature is locked.
			if (_friendBtn != null)
				_friendBtn.SetActive(value);
		}
	}

	public bool OnShop
	{
		set
		{
			if (_shop != null)
			{
				_shop.upStateColor = GetColor(value);
				_shop.SendMessage("SetState");
			}
			if (_shopBtn != null)
				_shopBtn.SetActive(value);
		
			// Every assignment either creates or removes the shop NPC, so each call to
			// CheckUnlockContents repeats the NPCManager request even when the unlock state has
			// not changed.
			if (value)
            {
                NPCManager.Shared.CreateNPC(NPCManager.NPC_ID.NPC_SHOP);
            }
            else
            {
                NPCManager.Shared.RemoveNPC(NPCManager.NPC_ID.NPC_SHOP);
			}			
		}
	}

	public bool OnBakery
	{
		set
		{
			if (_bakery != null)
			{
				_bakery.upStateColor = GetColor(value);
				_bakery.SendMessage("SetState");
			}
			if (_bakeryBtn != null)
				_bakeryBtn.SetActive(value);
			if (value)
            {
                NPCManager.Shared.CreateNPC(NPCManager.NPC_ID.NPC_BREAD);
            }
            else
            {
                NPCManager.Shared.RemoveNPC(NPCManager.NPC_ID.NPC_BREAD);
            }			
		}
	}

	public bool OnSisterRoom
	{
		set
		{
			if (_sister != null)
			{
				_sister.upStateColor = GetColor(value);
				_sister.SendMessage("SetState");
			}
			if (_sisterBtn != null)
				_sisterBtn.SetActive(value);
			if (value)
			{
				NPCManager.Shared.CreateNPC(NPCManager.NPC_ID.NPC_SISROOM);
			}
			else
			{
				NPCManager.Shared.RemoveNPC(NPCManager.NPC_ID.NPC_SISROOM);
			}	
		}
	}

	public bool OnForge
	{
		set
		{
			if (_forge != null)
			{
				_forge.upStateColor = GetColor(value);
				_forge.SendMessage("SetState");
			}
			if (_forgeBtn != null)
				_forgeBtn.SetActive(value);
			if (value)
			{
				NPCManager.Shared.CreateNPC(NPCManager.NPC_ID.NPC_WEAPON);
			}
			else
			{
				NPCManager.Shared.RemoveNPC(NPCManager.NPC_ID.NPC_WEAPON);
			}	
		}
	}

	/// <summary>
	/// The glow effect is toggled only inside the button's null check, so it follows the button's
	/// state and is skipped when no button is assigned.
	/// </summary>
	public bool OnPvP
	{
		set
		{
			if (_pvp != null)
			{
				_pvp.upStateColor = GetColor(value);
				_pvp.SendMessage("SetState");
				_pvpEffect.SetActive(value);
			}

		}
	}

	public bool OnDungeon
	{
		set
		{
			if (_dungeon != null)
			{
				_dungeon.upStateColor = GetColor(value);
				_dungeon.SendMessage("SetState");
				_dungeonEffect.SetActive(value);
			}
		}
	}

	/// <summary>
	/// Unlocking runes shows both the shortcut and the rune book object and also creates the rune
	/// NPC; locking hides both and removes the NPC.
	/// </summary>
	public bool OnRune
	{
		set
		{
			if (_rune != null)
			{
				_rune.upStateColor = GetColor(value);
				_rune.SendMessage("SetState");
			}
			if (_runeBtn != null)
				_runeBtn.SetActive(value);
			if (_runeBook != null)
				_runeBook.SetActive(value);
			if (value)
			{
				NPCManager.Shared.CreateNPC(NPCManager.NPC_ID.NPC_RUNE);
			}
			else
			{
				NPCManager.Shared.RemoveNPC(NPCManager.NPC_ID.NPC_RUNE);
			}	
		}
	}
	
	/// <summary>
	/// Practice, raid, soul and secret only change their button tint; they have no shortcut object
	/// or NPC.
	/// </summary>
	public bool OnPractice
	{
		set
		{
			if (_practice != null)
			{
				_practice.upStateColor = GetColor(value);
				_practice.SendMessage("SetState");
			}
		}
	}


	public bool OnRaid
	{
		set
		{
			if (_raid != null)
			{
				_raid.upStateColor = GetColor(value);
				_raid.SendMessage("SetState");
			}
		}
	}


	public bool OnSoul
	{
		set
		{
			if (_soul != null)
			{
				_soul.upStateColor = GetColor(value);
				_soul.SendMessage("SetState");
			}
		}
	}


	public bool OnSecret
	{
		set
		{
			if (_secret != null)
			{
				_secret.upStateColor = GetColor(value);
				_secret.SendMessage("SetState");
			}
		}
	}


	/// <summary>
	/// true shows the Google Play object and hides the Game Center object; false does the reverse.
	/// The China open market check runs last so that it overrides the first assignment and keeps
	/// Google Play hidden there.
	/// </summary>
	public bool OnDevice
	{
		set
		{
			_googlePlay.SetActive(value);
			_gameCenter.SetActive(!value);

            if (PELNOLIOCustom.IsChinaOpenMarket())
            {
                _googlePlay.SetActive(false);
            }
        }
	}

	/// <summary>
	/// A feature counts as unlocked once CanSkip reports its tutorial cutscene as skippable at
	/// lobby timing. The raid also needs both global flags. For example, with the raid tutorial
	/// done but IsRaidOpen false, the raid button stays grey.
	/// </summary>
	public void CheckUnlockContents()
	{
        
        OnFriend		= CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.TUTO_FRIEND.ToString(),ECUTSCENE_TIMING.AT_LOBBY);
		OnShop			= CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.TUTO_SHOP.ToString(),ECUTSCENE_TIMING.AT_LOBBY);
		OnBakery		= CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.BREAD_UNLOCK.ToString(),ECUTSCENE_TIMING.AT_LOBBY);
		OnSisterRoom	= CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.TUTO_SISROOM.ToString(),ECUTSCENE_TIMING.AT_LOBBY);
		OnForge 		= CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.TUTO_WEAPON_1.ToString(),ECUTSCENE_TIMING.AT_LOBBY);
		OnPvP 			= CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.TUTO_PVP.ToString(),ECUTSCENE_TIMING.AT_LOBBY);
		OnDungeon 		= CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.TUTO_DOC.ToString(),ECUTSCENE_TIMING.AT_LOBBY);
		OnRune 			= CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.TUTO_SKILL_EQUIP.ToString(),ECUTSCENE_TIMING.AT_LOBBY);
		OnPractice 		= CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.PRACTICE_UNLOCK.ToString(),ECUTSCENE_TIMING.AT_LOBBY);
		OnRaid 			= CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.RAID_UNLOCK.ToString(),ECUTSCENE_TIMING.AT_LOBBY) && GlobalSettingData.Shared.IsRaidOpen && GlobalSettingData.Shared.IsMCDF_ON;
		OnSoul 			= CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.SOUL_UNLOCK.ToString(),ECUTSCENE_TIMING.AT_LOBBY);
		OnSecret 		= CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.TUTO_MAP.ToString(),ECUTSCENE_TIMING.AT_LOBBY);
		// Always passes true here, so the Google Play object is shown and Game Center hidden,
		// except in the China open market.
		OnDevice 		= true;

		// Bakery setup and quest refresh run after all unlock states and NPCs have been applied.
		BakeryManager.Shared.Setup();

		QuestUIController.Shared.SetQuest();
	}

}
