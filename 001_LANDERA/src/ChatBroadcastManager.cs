/*
 * Keeps a lazily created singleton that survives scene loads and shows broadcast chat lines one
 * banner at a time. RegistNotice wraps a message the way a banner would and queues each resulting
 * line. Update dequeues a line at once when no banner is alive, and otherwise every 5 seconds. A
 * separate fixed banner, created on first use, holds a persistent message until it is
 * unregistered. The banner list and enable flag are static, so they outlive Release.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ChatBroadcastManager : MonoBehaviour 
{
	private const float _kMESSAGE_INTERVAL = 5f;
	
	static ChatBroadcastManager _inst;
	
	/// <summary>
	/// Hidden banner used only to measure how text wraps.
	/// </summary>
	private ChatBroadcastNotice sample;
	private ChatBroadcastNotice fixedBroadcast;
	
	/// <summary>
	/// Last fixed message shown; a repeat call with the same text does nothing.
	/// </summary>
	private string fixedBcText = string.Empty;
	
	
	
	private Queue<string> _messageQueue = new Queue<string>();
	private float _timer;

	static bool _enable = true;
	/// <summary>
	/// Banners destroy themselves, and a destroyed Unity object compares equal to null. Update
	/// therefore purges such entries before checking whether any banner is still showing.
	/// </summary>
	static List<ChatBroadcastNotice> _broadcastList = new List<ChatBroadcastNotice>();
	
	public static ChatBroadcastManager Inst
	{
		get
		{
			if(_inst==null)
			{
				GameObject go = new GameObject("_ChatBroadcastManager");
				_inst = go.AddComponent<ChatBroadcastManager>();
				
			}	
			return _inst;
		}
	}

	public void Init()
	{
	}
	
	public static void Release()
	{
		if(_inst != null)
		{
			Destroy(_inst.gameObject);
		}
		_inst = null;
	}
	
	public static bool Enable { 
		get { return _enable; }
		set { _enable = value; }
	}

	void Awake()
	{
		DontDestroyOnLoad(gameObject);
		Prepare();
	}

	void Prepare()
	{
		GameObject gg = (GameObject)GameObject.Instantiate(Resources.Load("UI/Chat/ChatBroadcastNotice"));
		gg.transform.parent = this.transform;
		sample = gg.GetComponent<ChatBroadcastNotice>();
		sample.gameObject.SetActive(false);
	}

	void Update()
	{
		if (_messageQueue.Count > 0 && Enable) 
		{
			_broadcastList.RemoveAll(n => n == null);
			if(_broadcastList.Count == 0)
			{
				_timer = 0f;
				Inst.Add(ChatBroadcastNotice.New(_messageQueue.Dequeue()));
			}
			else
			{
				// While a banner is alive, the next line waits for 5 seconds of smoothed frame
				// time since the last line was shown.
				_timer += Time.smoothDeltaTime;
				if( _timer > _kMESSAGE_INTERVAL)
				{
					Debug.Log("check chat broadcast");
					_timer = 0f;
					Inst.Add(ChatBroadcastNotice.New(_messageQueue.Dequeue()));
				}
			}
		}
	}
	
	public void RegistNotice(ChatDefinition def)
	{
		def.FullMsg(delegate(string msg) {
			
			// The sample is switched on only for the measurement and hidden again after the lines
			// are queued.
			sample.gameObject.SetActive(true);
			string formattedText = sample.GetFormmatedText(msg);
			string[] split = formattedText.Split(new string[]{"\n"}, System.StringSplitOptions.None);
			for(int i = 0 ; i < split.Length ; ++i)
			{
				// While time is paused, a line already waiting in the queue is skipped, so
				// repeated broadcasts do not pile up duplicates.
				if(Time.timeScale <= 0)
				{
					bool alreadyContains = false;
					foreach(string str in _messageQueue)
					{
		            	if(split[i] == str)
						{
							alreadyContains = true;
							break;
		            	}
		        	}
					if(alreadyContains)
					{
						continue;
					}
				}
				_messageQueue.Enqueue(split[i]);
			}
			sample.gameObject.SetActive(false);
			// The full, unsplit message is also added to the chat log.
			ChatCommunicator.Inst.AddNoticeBlue(msg);
        });
		// Registering a normal notice hides the fixed banner; this runs right after FullMsg is
		// called, not from inside the callback.
		if(fixedBroadcast != null)
		{
			fixedBroadcast.gameObject.SetActive(false);
		}
		
	}
	
	public void RegistNotice_Fixed(ChatDefinition def)
	{
		def.FullMsg(delegate(string msg) {
			if(fixedBcText != msg)
			{
				if(fixedBroadcast == null)
				{
					GameObject gg = (GameObject)GameObject.Instantiate(Resources.Load("UI/Chat/ChatBroadcastNotice"));
					gg.transform.parent = this.transform;
					fixedBroadcast = gg.GetComponent<ChatBroadcastNotice>();
				}
				
				fixedBroadcast.gameObject.SetActive(true);
				fixedBroadcast.SetTextForFixed(msg);
				fixedBcText = msg;
			}
        });
	}
	
	public void UnregistNotice_Fixed(ChatDefinition def)
	{
		if(fixedBroadcast != null)
		{
			fixedBroadcast.gameObject.SetActive(false);
		}
		// Clearing the stored text lets the same fixed message be shown again later.
		fixedBcText = string.Empty;
	}
	
	public void Remove(ChatBroadcastNotice notice)
	{
		if(_broadcastList.Contains(notice))
		{
			_broadcastList.Remove(notice);
		}
	}
	
	/// <summary>
	/// Duplicates are ignored, so a banner is counted once.
	/// </summary>
	public void Add(ChatBroadcastNotice notice)
	{
		if(!_broadcastList.Contains(notice))
		{
			_broadcastList.Add(notice);
		}
	}
	
}
