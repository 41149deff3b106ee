/*
 * Manages the lobby chat button. Once the player nickname is known, it connects chat to the lobby
 * and registers itself as Shared. It forwards each received message to the preview. Toggling the
 * button creates or closes the chat popup and shifts z by 100 so the button and popup are ordered
 * against each other. SetTopDepth parks the button at a caller-given z. Chat segments also read
 * the static IsTopDepth to disable their links. CheckChatPunishment asks the server for the
 * remaining chat-ban time and schedules its own next check.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ChatManager : MonoBehaviour
{
	/// <summary>
	/// Seconds between punishment checks when no ban time remains.
	/// </summary>
	private const float _kCHECK_TIME = 300f;
	

	public static ChatManager _shared = null;
	public static ChatManager Shared
	{
		get { return _shared; }
		set { _shared = value; }
	}
	
	/// <summary>
	/// Static so segment classes can read it without a ChatManager reference.
	/// </summary>
	private static bool _isTopDepth = false;
	public static bool IsTopDepth
	{
		get
		{
			return _isTopDepth;
		}
		set
		{
			_isTopDepth = value;
		}
	}

	public ChatPreview ChatPreview;
	public tk2dUIToggleButton toggleBtn;

	private Vector3 _initPos;
	private Vector3 _topPos;
	
	private ChatPopup chatPopup;
	
	/// <summary>
	/// Shared stays null until the nickname wait ends, even though the button already exists.
	/// </summary>
	IEnumerator Start()
	{
		_initPos = transform.position;

		while (string.IsNullOrEmpty(PlayerInfo.Shared.NickName))
		{
			yield return null;
		}

		GooglePlayManager.Shared.IncrementAchievement("ACHIEVEMENT_ID_PLACEHOLDER");

		ChatCommunicator.Inst.ConnectToLobby();

		PlayerInfoBar.Shared.UpdateSimplePlayerInfo();

		Shared = this;
	}
	
	void OnDestroy()
	{
		Shared = null;
	}

	void OnEnable()
	{
		ChatCommunicator.OnReceiveChat += OnReceiveChat;
	}

	void OnDisable()
	{
		ChatCommunicator.OnReceiveChat -= OnReceiveChat;
	}

	void OnToggle(tk2dUIToggleButton toggle)
	{
		EventAnalysisManager.Inst.checkCgpReward("lobbyclick", 14);

		if (toggle.IsOn)
		{
			if (IsTopDepth)
			{
				// At top depth, the popup is placed 100 beyond the saved top z; for example, a
				// _topPos.z of -50 puts the popup at 50. Otherwise the button is moved to the
				// popup's z minus 100.
				chatPopup = PopupUIManager.Shared.CreatePopup(PopupType.Chat, true).GetComponent<ChatPopup>();
				chatPopup.manager = this;
				chatPopup.transform.SetLocalZ(_topPos.z + 100f);
			}
			else
			{
				chatPopup = PopupUIManager.Shared.CreatePopup(PopupType.Chat, false).GetComponent<ChatPopup>();
				chatPopup.manager = this;
				transform.SetLocalZ(chatPopup.transform.position.z - 100f);
			}
		}
		else
		{
			if (null != chatPopup)
				chatPopup.Exit();
			
			if (IsTopDepth == false)
			{
				SetInitPos();
			}
		}
	}

	void SetInitPos()
	{
		transform.SetLocalZ(_initPos.z);
	}

	/// <summary>
	/// A z of 0 leaves top depth and any other value enters it. A call that matches the current
	/// mode returns early, so _topPos is captured only on the first entry.
	/// </summary>
	public void SetTopDepth(float z = 0)
	{
		if (z == 0)
		{
			if (IsTopDepth == false)
				return;
			
			if (null != chatPopup)
			{
				// Leaving top depth while the popup is open restores the same 100-unit offset used
				// in OnToggle.
				transform.SetLocalZ(chatPopup.transform.position.z - 100f);
			}
			else
			{
				SetInitPos();
			}
			
			IsTopDepth = false;
		}
		else
		{
			if (IsTopDepth == true)
				return;
			
			transform.SetLocalZ(z);
			_topPos = transform.position;
			
			IsTopDepth = true;
		}
	}

	void OnReceiveChat(ChatDefinition def)
	{
		ChatPreview.SetText(def);
	}
	
	#region

	IEnumerator Co_CheckPunish(float delaySec)
	{
		yield return new WaitForSeconds(delaySec);
		
		CheckChatPunishment();
	}

	#endregion

	#region accessor
	
	/// The chat punish remain time.
	private static float chatPunishRemainTimeSec = 0f;
	/// <summary>
	/// Gets or sets the chat punish remain time.
	/// </summary>
	/// <value>The chat punish remain time.</value>
	public static float CHAT_PUNISH_REMAIN_TIME
	{
		set {
			chatPunishRemainTimeSec = value;
		}
		get {
			return chatPunishRemainTimeSec;
		}
	}
	
	#endregion
	
	public void CheckChatPunishment()
	{
		NetCommunicator.NewRequest("get_player_punishment",
		                           NetHelper.PlayerIdParam,
		                           "get_player_punishment",
		                           null,
		                           delegate(NetCommunicator.Response res)
		{
			if (res.IsSucceed)
			{
				Hashtable ht = res.JsonHash["player_punishment"] as Hashtable;
				foreach (string key in ht.Keys)
				{
					switch(key)
					{
					case "chatting":
						// Only the "chatting" entry is read; the unboxing cast requires its stored
						// value to be a float.
						chatPunishRemainTimeSec = (float)ht[key];
						break;
					}
				}
				
				// For example, 120 seconds remaining rechecks after 120 s; 0 or less rechecks
				// every 300 s.
				if ( 0f < chatPunishRemainTimeSec)
				{//! check count if remain time exists
					StartCoroutine(Co_CheckPunish(chatPunishRemainTimeSec));
				}
				else 
				{
					StartCoroutine(Co_CheckPunish(_kCHECK_TIME));
				}
			}
			else
			{//! retry when Network is not worked
				// A failed request is reissued at once with no delay.
				CheckChatPunishment();
			}
		}).Call(false);
	}
}
