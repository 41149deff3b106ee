/*
 * Keeps one long-lived chat client on a uLobby lobby server. It sends Login, Chat, Whisper,
 * SwitchChannel and hero-broadcast RPCs, and turns the RPCs it receives into ChatDefinition
 * entries. Every received entry goes through AddEntry and TryAddEntry, which sort it by action
 * type. Normal, notice and whisper entries go into the capped static ChannelEntries and
 * WhisperEntries lists. Fixed notices go into NoticeEntries, and system alerts go to
 * ChatBroadcastManager. OnReceiveChat fires only for entries that were stored in the lists. Before
 * an outgoing channel message is sent, it must pass a level check, a server-set punishment timer
 * and a local repeat-spam check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Procurios.Public;

public class ChatCommunicator : MonoBehaviour
{
	public delegate void ReceiveChatDelegate(ChatDefinition def);
	public static event ReceiveChatDelegate OnReceiveChat;
	public static event VoidDelegate OnNoticeUpdate;
	public static event System.Action OnSwitchChannel;

	/// <summary>
	/// Recent accepted messages after normalization, keyed by the realtimeSinceStartup at which
	/// each was accepted. CheckSoftPunish compares new messages against this and trims it.
	/// </summary>
	private Dictionary<float, string> chatMsgBuffer = new Dictionary<float, string>();
	private List<float> chatMsgRemoveKeyList = new List<float>();
	private StringBuilder sb = new StringBuilder();
	/// <summary>
	/// Timestamps of buffered messages that later messages matched. Its count becomes warningCount
	/// and is compared with ChatWarningCount.
	/// </summary>
	private Queue<float> chatWarningBuffer = new Queue<float>();
	private int warningCount = 0;

	private const string _kKEY = "key";
	public const string _kNICK_NAME = "name";
	private const string _kHOW_TO = "howto";
	private const string _kMY_CHANNEL = "MY_CHANNEL";
	private const string _kUSE_DYNAMIC = "dynamic";

	public static string Channel = string.Empty;
	/// <summary>
	/// Cap on each of ChannelEntries and WhisperEntries. CheckMaxEntries drops the oldest entry
	/// before an add, so a list never grows past this through TryAddEntry.
	/// </summary>
	public static readonly int kMaxEntries = 50;

	public static List<ChatDefinition> ChannelEntries = new List<ChatDefinition>();
	public static List<ChatDefinition> WhisperEntries = new List<ChatDefinition>();
	public static Dictionary<string, ChatDefinition> NoticeEntries = new Dictionary<string, ChatDefinition>();

	/// <summary>
	/// Realtime second at which the current soft-punish ban ends. It is static, so it outlives
	/// Release and a new instance.
	/// </summary>
	private static float lastWarningTime = 0f;
	/// <summary>
	/// Number of bans escalated in a row. It indexes ChatWarningBanTimeArray and is also shown in
	/// the blocked notice.
	/// </summary>
	private static int lastWarningLevel = 0;

	#region single tone
	private static ChatCommunicator _inst;
	/// <summary>
	/// Lazily creates a host GameObject on first access. Static senders such as SendChat therefore
	/// always have an instance, even before one exists in the scene.
	/// </summary>
	public static ChatCommunicator Inst
	{
		get
		{
			if (_inst == null)
			{
				GameObject obj = new GameObject("_ChatCommunicator");
				_inst = obj.AddComponent<ChatCommunicator>();
			}
			return _inst;
		}
	}
	/// <summary>
	/// Clears the channel and whisper lists but not NoticeEntries. Destroying the object runs
	/// OnDestroy, which unhooks the lobby callbacks and disconnects.
	/// </summary>
	public static void Release()
	{
		ClearEntry();
		if (_inst != null)
		{
			Destroy(_inst.gameObject);
		}
		_inst = null;
	}

	void Awake()
	{
		uLobby.Log.minLevel = default(uLobby.LogLevel);
		// Keeps the connection and its listeners alive across scene loads.
		DontDestroyOnLoad(gameObject);
		_inst = this;
	}
	#endregion

	void Start()
	{
		// The listener registration lets the lobby deliver the [RPC] methods below to this
		// component.
		uLobby.Lobby.AddListener(this);
		uLobby.Lobby.OnConnected += OnPeerConnected;
		uLobby.Lobby.OnDisconnected += OnPeerDisconnected;
		uLobby.Lobby.OnFailedToConnect += OnFailedToConnectdd;
	}

	void OnDestroy()
	{
		uLobby.Lobby.RemoveListener(this);
		uLobby.Lobby.OnConnected -= OnPeerConnected;
		uLobby.Lobby.OnDisconnected -= OnPeerDisconnected;
		uLobby.Lobby.OnFailedToConnect -= OnFailedToConnectdd;
		uLobby.Lobby.DisconnectImmediate();
	}

	public void ConnectToLobby()
	{
		// IsConnected also counts the Connecting state, so a pending attempt is not started twice.
		// Failures reported later arrive through OnFailedToConnectdd.
		if (IsConnected == false)
		{
			if (Config.ShouldLogNet)
			{
				Debug.LogWarning(string.Format("ConnectToLobby:{0}:{1}", Config.ChatUrl, Config.ChatPort));
			}

			uLobby.LobbyConnectionError err = uLobby.Lobby.ConnectAsClient(Config.ChatUrl, Config.ChatPort);
			if (err != uLobby.LobbyConnectionError.NoError)
			{
				lcLogNCrash.sendInfo("Chatting Connection Error\n" + err.ToString());
				if (Config.ShouldLogNet)
				{
					Debug.LogError(err);
				}
			}
		}
	}
	public static void ClearEntry()
	{
		ChannelEntries.Clear();
		WhisperEntries.Clear();
	}
	#region uLobby Callback
	/// <summary>
	/// The server's answer to the Login RPC comes back as OnLogin. The saved channel preference is
	/// sent as 0 when none is stored.
	/// </summary>
	private void OnPeerConnected()
	{
		var sendMessage = new Hashtable();
		sendMessage.Add("nickname", PlayerInfo.Shared.NickName);
		sendMessage.Add("id", LocalDatabase.UUID);
		sendMessage.Add("country", EtcUtils.GetCountryCode());

		int myChannel = PlayerPrefs.GetInt(_kMY_CHANNEL, 0);
		sendMessage.Add("mychannel", myChannel);

		if (Config.ShouldLogNet)
		{
			Debug.Log("OnPeerConnected : " + JSON.JsonEncode(sendMessage, false));
		}
		SendRPC("Login", JSON.JsonEncode(sendMessage, false));
	}
	private void OnPeerDisconnected()
	{
		if (Config.ShouldLogNet)
		{
			Debug.Log("OnPeerDisconnected : " + uLobby.Lobby.peerType);
		}

		AddNotice(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_CHAT_SERVER_DISCONNECT"));
		// Reconnects immediately after any disconnect; Release's own disconnect happens after the
		// callbacks are removed.
		ConnectToLobby();
	}

	private void OnFailedToConnectdd(uLobby.LobbyConnectionError error)
	{
		lcLogNCrash.sendInfo("Chatting Connection Error\n" + error.ToString());
		if (Config.ShouldLogNet)
		{
			Debug.LogError(error);
		}
	}
	#endregion

	#region RPC Call
	[RPC]
	private void OnLogin(string channel)
	{
		if (Config.IsDebug)
		{
			Debug.Log(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHAT_INFO_INTO_CHANNEL"), channel));
		}
		Channel = channel;
		AddNotice(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHAT_INFO_INTO_CHANNEL"), Channel));

		if (OnSwitchChannel != null)
		{
			OnSwitchChannel();
		}

		// A saved preferred channel is cleared when the server put the player elsewhere. For
		// example, if 3 is saved and the server answers "7", it is reset to 0. A non-numeric
		// channel parses as 0 and also resets it.
		int myChannel = PlayerPrefs.GetInt(_kMY_CHANNEL, 0);
		if (myChannel > 0)
		{
			int rec = 0;
			int.TryParse(channel, out rec);
			if (myChannel != rec)
			{
				PlayerPrefs.SetInt(_kMY_CHANNEL, 0);
			}
		}
	}

	[RPC]
	private void Chat(string jsonString)
	{
		ChatDefinition def = ChatDefinition.Deserialize(jsonString);
		AddEntry(def);
	}

	[RPC]
	private void Broadcast_LikedHero(string jsonString)
	{
		// Needs key, howto and name; dynamic is optional. howto is a locale key, resolved through
		// the dynamic or the static table depending on that flag.
		var message = JSON.JsonDecode(jsonString) as Hashtable;
		if (!message.ContainsKey(_kKEY) || !message.ContainsKey(_kHOW_TO) || !message.ContainsKey(_kNICK_NAME))
			return;

		string key = message[_kKEY] as string;
		string howto = message[_kHOW_TO] as string;
		string nickName = message[_kNICK_NAME] as string;
		bool useDynamic = false;
		if (message.ContainsKey(_kUSE_DYNAMIC))
		{
			useDynamic = (bool)message[_kUSE_DYNAMIC];
		}

		if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(howto) || string.IsNullOrEmpty(nickName))
			return;

		string str = useDynamic ? DynamicTextLocaleDefinition.GetCurrentLocaleText(howto) : TextLocaleDefinition.GetCurrentLocaleText(howto);

		ChatDefinition def = ChatDefinitionTemplate.Build_HeroLinkedText_Star(nickName, key, str);

		// The template returns null when the key names neither a hero nor a weapon; such
		// broadcasts are dropped.
		if (def == null)
			return;

		AddEntry(def);
	}
	
	[RPC]
	private void Error_NotConnectedUser(string userName)
	{
		ChatDefinition def = ChatDefinition.New_Notice().AddSimpleSegment(
			ECHAT_OBJECT.Text_Whisper,
			string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_CHAT_WHISPER_DISCONNECT"), userName));
		AddEntry(def);
	}

	[RPC]
	private void Error_ChannelIsFull(string channel)
	{
		ChatDefinition def = ChatDefinition.New_Notice().AddSimpleSegment(
			ECHAT_OBJECT.Text_Notice,
			string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_CHAT_CHANNEL_FULL"), channel));
		AddEntry(def);
	}

	[RPC]
	private void Punishment(string jsonString)
	{
		// The payload is the remaining punishment in seconds. Unparsable text leaves the current
		// value unchanged.
		float result = 0.0f;
		if (float.TryParse(jsonString, out result))
		{
			ChatManager.CHAT_PUNISH_REMAIN_TIME = result;
		}
	}
	#endregion

	#region Public Method For Outer Class
	void AddNotice(string content)
	{
		AddEntry(ChatDefinition.New_Notice().AddSimpleSegment(ECHAT_OBJECT.Text_Notice, content));
	}
	public void AddNoticeBlue(string content)
	{
		AddEntry(ChatDefinition.New_Notice().AddSimpleSegment(ECHAT_OBJECT.Text_FixedNotice, content));
	}

	/// <summary>
	/// Listeners are notified only when TryAddEntry stored the entry. System and fixed-notice
	/// entries are handled there without this event.
	/// </summary>
	private void AddEntry(ChatDefinition def)
	{
		if (TryAddEntry(def) && OnReceiveChat != null)
		{
			OnReceiveChat(def);
		}
	}

	private void SendRPC(string RPCName, string param)
	{
		if (Config.IsDebug)
		{
			Debug.Log("SendRPC :" + RPCName + ", Param :" + param);
		}
		uLobby.Lobby.RPC(RPCName, uLobby.Lobby.lobby, param);
	}

	/// <summary>
	/// Checks run in this order: connection, then level, then the server punishment timer, then the
	/// local soft punish. Only a message passing all of them is sent. While disconnected the
	/// message is dropped, not queued, and a reconnect starts.
	/// </summary>
	public static void SendChat(string msg)
	{
		if (IsConnected == true)
		{
			if (PlayerInfo.Shared.Level < GlobalSettingData.Shared.MinChatLevel)
			{
				Inst.AddNotice(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_CHATTING_BLOCKED_LEVEL"), GlobalSettingData.Shared.MinChatLevel));
			}
			else
			{
				if (ChatManager.CHAT_PUNISH_REMAIN_TIME > 0)
				{
					// For example, 3725 seconds is shown as 1, 2, 5 (hours, minutes, seconds).
					// Whole days are not shown, because Hours only spans 0 to 23.
					TimeSpan timeSpan = TimeSpan.FromSeconds(ChatManager.CHAT_PUNISH_REMAIN_TIME);

					Inst.AddNotice(TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHATTING_BLOCKED") + string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REPORT_COOLTIME_TIME"),
					timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds));
				}
				else
				{
					if (false == Inst.CheckSoftPunish(msg))
					{
						ChatDefinition def = ChatDefinition.New_Normal().AddSimpleSegment(ECHAT_OBJECT.Text_Normal, msg);
						Inst.SendRPC("Chat", def.Serialize());
					}
					else
					{
						Inst.AddNotice(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_CHATTING_BLOCKED_ACCOUNT_DESC"), lastWarningLevel));
					}
				}
			}
		}
		else
		{
			Inst.AddNotice(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_CHAT_CONNECTING"));
			Inst.ConnectToLobby();
		}
	}

	public static void Broadcast_LinkedText_Hero(string key, string howto, bool useDynamic = false)
	{
		if (IsConnected == true)
		{
			// These keys match the ones Broadcast_LikedHero reads on receipt.
			var message = new Hashtable();
			message.Add(_kNICK_NAME, PlayerInfo.Shared.NickName);
			message.Add(_kKEY, key);
			message.Add(_kHOW_TO, howto);
			message.Add(_kUSE_DYNAMIC, useDynamic);
			Inst.SendRPC("Broadcast_LikedHero", JSON.JsonEncode(message, false));
		}
		else
		{
			Inst.AddNotice(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_CHAT_CONNECTING"));
			Inst.ConnectToLobby();
		}
	}
	public static void Whisper(string friendID, string msg)
	{
		if (IsConnected == true)
		{
			ChatDefinition def = ChatDefinition.New_Whisper(friendID).AddSimpleSegment(ECHAT_OBJECT.Text_Whisper, msg);
			Inst.SendRPC("Whisper", def.Serialize());
		}
		else
		{
			Inst.AddNotice(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_CHAT_CONNECTING"));
			Inst.ConnectToLobby();
		}
	}

	/// <summary>
	/// Does nothing while disconnected or when already in that channel. The preference is saved
	/// before the request, and Channel itself is only set by OnLogin.
	/// </summary>
	public static void SwitchChannel(int channel)
	{
		if (IsConnected == true)
		{
			string switchChanel = channel.ToString();
			if (Channel != switchChanel)
			{
				if (null != Inst)
				{
					PlayerPrefs.SetInt(_kMY_CHANNEL, channel);
					Inst.SendRPC("SwitchChannel", switchChanel);
				}
			}
		}
	}
	#endregion

	#region Helper
	private static bool IsConnected
	{
		get { return uLobby.Lobby.connectionStatus == uLobby.LobbyConnectionStatus.Connecting || uLobby.Lobby.connectionStatus == uLobby.LobbyConnectionStatus.Connected; }
	}

	/// <summary>
	/// Uses equality, so it relies on the lists only growing through TryAddEntry, which calls this
	/// before every add.
	/// </summary>
	private void CheckMaxEntries()
	{
		if (ChannelEntries.Count == kMaxEntries)
			ChannelEntries.RemoveAt(0);
		if (WhisperEntries.Count == kMaxEntries)
			WhisperEntries.RemoveAt(0);
	}
	/// <summary>
	/// Returns true only when the entry was put into ChannelEntries or WhisperEntries. Notices and
	/// whispers go into both lists; normal chat only goes into the channel list.
	/// </summary>
	private bool TryAddEntry(ChatDefinition def)
	{
		CheckMaxEntries();

		switch (def.ActionType)
		{
			case ECHAT_ACTION.Normal:
				{
					ChannelEntries.Add(def);
					break;
				}
			case ECHAT_ACTION.Notice:
				{
					ChannelEntries.Add(def);
					WhisperEntries.Add(def);

					break;
				}
			case ECHAT_ACTION.System:
				{
					ShowSystemAlertMessage(def);
					return false;
				}
			case ECHAT_ACTION.System_Fixed_Start:
				{
					// Fixed notices are keyed by their full display text. A duplicate start is
					// ignored, and an end removes the notice with the same text. OnNoticeUpdate
					// fires only when the dictionary actually changed.
					var msg = def.GetFullMsg();
					if (NoticeEntries.ContainsKey(msg) == false)
					{
						NoticeEntries.Add(msg, def);

						// event callback
						if (OnNoticeUpdate != null)
							OnNoticeUpdate();
					}

					return false;
				}
			case ECHAT_ACTION.System_Fixed_End:
				{
					var msg = def.GetFullMsg();
					if (NoticeEntries.Remove(msg) == true)
					{
						// event callback
						if (OnNoticeUpdate != null)
							OnNoticeUpdate();
					}

					return false;
				}
			case ECHAT_ACTION.Whisper:
				{
					ChannelEntries.Add(def);
					WhisperEntries.Add(def);
					break;
				}
			default:
				return false;
		}
		return true;
	}

	private void ShowSystemAlertMessage(ChatDefinition def)
	{
		ChatBroadcastManager.Inst.RegistNotice(def);
	}
	private void ShowSystemFixed_AlertMessage(ChatDefinition def, bool active)
	{
	}

	/// <summary>
	/// Returns true when the message must be blocked. A ChatWarningCount of 0 or less turns the
	/// check off.
	/// </summary>
	private bool CheckSoftPunish(string msg)
	{
		if (GlobalSettingData.Shared.ChatWarningCount <= 0)
			return false;

		// already warning
		if (warningCount >= GlobalSettingData.Shared.ChatWarningCount && Time.realtimeSinceStartup < lastWarningTime)
			return true;

		// Strips spaces and common punctuation so that variants such as "hi!!" and "h i" compare
		// equal. Text made only of these characters becomes empty.
		sb.Length = 0;
		sb.Append(msg);
		sb.Replace(" ", string.Empty);
		sb.Replace("!", string.Empty);
		sb.Replace("?", string.Empty);
		sb.Replace("~", string.Empty);
		sb.Replace("@", string.Empty);
		sb.Replace("#", string.Empty);
		sb.Replace("^", string.Empty);
		sb.Replace("*", string.Empty);
		sb.Replace("=", string.Empty);
		sb.Replace("+", string.Empty);
		sb.Replace("/", string.Empty);
		sb.Replace("\\", string.Empty);
		sb.Replace(".", string.Empty);
		sb.Replace(",", string.Empty);
		msg = sb.ToString();

		chatMsgRemoveKeyList.Clear();
		foreach (var kv in chatMsgBuffer)
		{
			// Each new message is matched against at most one recent entry, when either text
			// contains the other. An empty normalized message is contained in every recent entry.
			// Entries older than ChatWarningTime are removed, and their warning timestamp is
			// dropped only if it is at the front of the queue.
			if (Time.realtimeSinceStartup - kv.Key < GlobalSettingData.Shared.ChatWarningTime && string.IsNullOrEmpty(kv.Value) == false)
			{
				if (kv.Value.Contains(msg) == true)
				{
					chatWarningBuffer.Enqueue(kv.Key);
					break;
				}
				else if (msg.Contains(kv.Value) == true)
				{
					chatWarningBuffer.Enqueue(kv.Key);
					break;
				}
			}
			else
			{
				chatMsgRemoveKeyList.Add(kv.Key);

				if (chatWarningBuffer.Count > 0 && chatWarningBuffer.Peek() == kv.Key)
				{
					chatWarningBuffer.Dequeue();
				}
			}
		}
		foreach (var key in chatMsgRemoveKeyList)
			chatMsgBuffer.Remove(key);

		// With ChatWarningCount 3, sending "hi" four times inside the window works like this: the
		// first is only buffered, and the second, third and fourth each match. The queue reaches 3
		// on the fourth, which triggers a ban.
		warningCount = chatWarningBuffer.Count;
		if (warningCount >= GlobalSettingData.Shared.ChatWarningCount)
		{
			chatMsgBuffer.Clear();
			chatWarningBuffer.Clear();

			// A new ban within ChatWarningStayTime of the previous ban's end escalates. For
			// example, take ChatWarningBanTimeArray {60, 300, 900} and ChatWarningBanTimeCount 3:
			// the bans are 60 s (level 1), then 300 s (level 2), then 900 s (level 3). After that
			// the level is clamped to 2, so 900 s repeats. A ban outside that window restarts at
			// the first duration.
			if (Time.realtimeSinceStartup - lastWarningTime < GlobalSettingData.Shared.ChatWarningStayTime)
			{
				// reset warning level
				if (lastWarningLevel >= GlobalSettingData.Shared.ChatWarningBanTimeCount)
				{
					lastWarningLevel = (GlobalSettingData.Shared.ChatWarningBanTimeCount - 1);
				}

				lastWarningTime = Time.realtimeSinceStartup + GlobalSettingData.Shared.ChatWarningBanTimeArray[lastWarningLevel];
				lastWarningLevel++;
			}
			else
			{
				lastWarningTime = Time.realtimeSinceStartup + GlobalSettingData.Shared.ChatWarningBanTimeArray[0];
				lastWarningLevel = 1;
			}
			return true;
		}

		chatMsgBuffer.Add(Time.realtimeSinceStartup, msg);
		return false;
	}
	#endregion
}
