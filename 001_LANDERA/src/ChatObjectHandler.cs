/*
 * Holds the link actions for chat segments and the segment base class. A segment definition may
 * name a method. When Def is set, ChatObject_Base looks that name up on ChatObjectHandler by
 * reflection and enables its collider only if a name is given. ExecuteMethod invokes the handler
 * with MethodParam unless the chat button is at top depth. The handlers open hero or weapon detail
 * popups from local definitions. They can also search a player by name, fetch that player's mascot
 * weapon and costume, and then show a friend info popup.
 */
using UnityEngine;
using System.Collections;

public static class ChatObjectHandler
{
	public enum EMETHOD
	{
		ShowHeroPopup,
		ShowWeaponPopup,
		SetWhisper,
		ShowFriendPopup,
	}

	public static void ShowWeaponPopup(string key)
	{
		PopupUIManager.Shared.CreatePopup(PopupType.WeaponCollectionDetailUI, true).GetComponent<WeaponCollectionDetailUI>()
			.Set(LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(key), null, -1);
	}

	public static void ShowHeroPopup(string key)
	{
		PopupUIManager.Shared.CreatePopup(PopupType.CollectionDetailUI, true).GetComponent<CollectionDetail>()
			.SetPopup(LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(key), null, -1);
	}

	public static void SetWhisper(string key)
	{
	}

	public static void ShowFriendPopup(string key)
	{
		// Taps on an empty name or the player's own nickname open nothing.
		if (string.IsNullOrEmpty(key) || key == PlayerInfo.Shared.NickName)
			return;

		Hashtable param = NetHelper.PlayerIdParam;
		param.Add("name", key);

		NetCommunicator.NewRequest("search_player",
		                           param,
		                           "friendsearch",
		                           null,
		                           delegate(NetCommunicator.Response response)
		{
			// A failed search, or a reply without "player", shows nothing.
			if (response.IsSucceed && response.JsonHash.ContainsKey("player"))
			{
				FriendData friend = FriendData.ParseRemote(response.JsonHash["player"] as Hashtable);
				// A "player" entry that does not parse is treated as not found, and an error popup
				// is shown.
				if (null == friend)
				{
					ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_SEARCH_NOT_EXISTS_TITLE"),
					                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_SEARCH_NOT_EXISTS_DESC"),
					                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"),
					                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
					                             SimpleMessageBoxPopup.Style.ERROR,
					                             ServerError.ErrorHandler.None,
					                             ServerError.ErrorHandler.None,
					                             null);
					return;
				}

				RequestMascotWeapon(key, friend);
			}
		}).Call(true);
	}

	private static void RequestMascotWeapon(string key, FriendData item)
	{
		if (string.IsNullOrEmpty(key) || null == item)
			return;

		Hashtable param = new Hashtable();
		param.Add("friendname", key);

		NetCommunicator.NewRequest("get_friend_mascotchar_info",
		                           param,
		                           "get_friend_mascot_info",
		                           null,
		                           delegate(NetCommunicator.Response response)
		{
			// The popup opens even if this request fails, showing only the searched data. Weapon
			// and costume are each set only when present.
			if (response.IsSucceed)
			{
				Hashtable ht = response.JsonHash["friend_mascotchar_weapon"] as Hashtable;
				if (null != ht)
				{
					OwnedWeaponDefinition weapon = OwnedWeaponDefinition.ParseRemote(ht);
					item.LeaderWeapon = weapon;
				}

				ht = response.JsonHash["friend_mascotchar_costume"] as Hashtable;
				if (null != ht)
				{
					OwnedCostumeDefinition costume = OwnedCostumeDefinition.ParseRemote(ht);
					item.LeaderCostume = costume;
				}
			}

			FriendInfoSimplePopup popup = PopupUIManager.Shared.CreatePopup(PopupType.FriendInfoSimplePopup, true).GetComponent<FriendInfoSimplePopup>();
			popup.SetData(item);
		}).Call(true);
	}
}

/// <summary>
/// RequireComponent guarantees the BoxCollider and tk2dUIItem that the collider code below depends
/// on.
/// </summary>
[RequireComponent(typeof(BoxCollider))]
[RequireComponent(typeof(tk2dUIItem))]
public abstract class ChatObject_Base : MonoBehaviour
{
	/// <summary>
	/// Set by ChatObject.Build to track which wrapped line this segment sits on.
	/// </summary>
	public int LineIndex = 0;
	
	private ChatSegmentDefinition		_def;
	
	protected ChatSegmentDefinition Def
	{
		get
		{
			return _def;
		}
		set
		{
			_def = value;
			
			// _def is assigned first because FindMethod reads Def.
			FindMethod();
			
			if (string.IsNullOrEmpty(_def.MethodName) == false)
			{
				collider.enabled = true;
			}
			else
			{
				collider.enabled = false;
			}
		}
	}
	
	public abstract float GetWidth();
	public abstract float GetHeight();
	
	public abstract void Set(ChatSegmentDefinition def);
	
	protected void FixColliderBounds()
	{
		tk2dCustom_FixColliderBounds.FixColliderBounds(GetComponent<tk2dUIItem>());
		
		BoxCollider bc = GetComponent<tk2dUIItem>().collider as BoxCollider;
		if (null != bc)
		{
			// Grows the fitted box by 10 on x and y, widening the tap area.
			bc.size = new Vector3(bc.size.x + 10f, bc.size.y + 10f, bc.size.z);
		}
	}

	private System.Reflection.MethodInfo _mi	= null;
	
	private void FindMethod()
	{
		if(string.IsNullOrEmpty(Def.MethodName))
			return;

		// Without a param, the method is looked up by name alone. With one, the lookup targets an
		// overload taking a single string. Invoke always passes one argument.
		if (string.IsNullOrEmpty(Def.MethodParam))
		{
			_mi = typeof(ChatObjectHandler).GetMethod(Def.MethodName); 
		}
		else
		{
			_mi = typeof(ChatObjectHandler).GetMethod(Def.MethodName, new System.Type[] {typeof(string)});
		}
	}
	
	protected void ExecuteMethod()
	{
		if (null == _mi)
			return;

		// Links do nothing while the chat button sits at top depth.
		if (ChatManager.IsTopDepth)
			return;
		
		_mi.Invoke(null, new object[] {Def.MethodParam});
	}
}
