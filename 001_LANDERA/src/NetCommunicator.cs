/*
 * Batches game-server calls into one encrypted POST per batch and routes each reply entry back to
 * the call that made it. Callers build a Request with NewRequest and Call it; Update then runs a
 * short timer, and SendQueuedRequests moves the whole queue into a SendContext and starts
 * CO_SendAndReceive. That coroutine caches each request with RequestRecovery, stores the batch in
 * sendedContextTable, registers each request in runningRequests under its unique key, and waits
 * for the reply or a timeout. Replies are decrypted when they are not plain JSON, checked for
 * session errors, and matched back by DispatchResponse. Failed batches go through RetryRequest,
 * which retries automatically and then asks the user.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Only one instance is active at a time: Awake replaces any earlier one, and static Call and
/// DispatchResponse reach it through Shared.
/// </summary>
public class NetCommunicator : MonoBehaviour {
    /// <summary>
    /// Limits how many unreachable attempts in one batch show the reconnect popup before
    /// OnInternetNotReachable is raised instead.
    /// </summary>
    private const			int				_kINTERNET_REACHABILITY_MAX		= 3;
	/// <summary>
	/// EnableRetry holds while tryCount is below this value, so a batch gets two automatic retries
	/// before the user is asked.
	/// </summary>
	private const			int				_kAUTO_RETRY_MAX				= 2;
    /// <summary>
    /// Seconds RetryRequest waits before it resends a batch automatically.
    /// </summary>
    private const			float			_kRETRY_DELAY					= 1f;
	
	/// <summary>
	/// Key and IV that IsValidSession uses to decrypt a reply that does not decode as plain JSON.
	/// </summary>
	private const			string			_kAES_DEC_KEY					= "AES_DECRYPT_KEY_PLACEHOLDER_0000";
	private const			string			_kAES_DEC_IV					= "AES_DEC_IV_00000";
	/// <summary>
	/// Key and IV that CO_SendAndReceive uses to encrypt the outgoing body.
	/// </summary>
	private const			string			_kAES_ENC_KEY					= "AES_ENCRYPT_KEY_PLACEHOLDER_0000";
	private const			string			_kAES_ENC_IV					= "AES_ENC_IV_00000";
	
	/// <summary>
	/// Awake removes all handlers through ForceClearErrorEvent.
	/// </summary>
	public delegate			void			ErrorDelegate					(SendContext requests, string error);
	public event			ErrorDelegate	OnError							= null;
	

	public	delegate		void			RequestDelegate					(Request req);
	public	delegate		void			ResponseDelegate				(Response res);

	/// <summary>
	/// Identifies one call by its action, tag and a process-wide index; "action.tag@index" is the
	/// key under which replies are matched.
	/// </summary>
	public	class			RequestContext
	{
		public	event		RequestDelegate	OnSend							= null;
		public	event		ResponseDelegate OnResponse						= null;

		/// <summary>
		/// Shared by every context; it is pre-incremented, so the first index is 1 and no two
		/// contexts share one.
		/// </summary>
		private static long _index										= 0;

		private long		requestIndex;
		private string		action;
		private string		tagId;

		public	long		RequestIndex									{ get { return requestIndex; } set { requestIndex = value; } }
		public	string		Action											{ get { return action; } }
		public	string		TagID											{ get { return tagId; } }


		internal RequestContext(string action, string id, RequestDelegate on_send_func, ResponseDelegate on_response_func)
		{
			this.action														= action;
			this.tagId														= id;
			this.requestIndex												= ++_index;

			OnSend															= null;
			OnResponse														= null;
			// Added before the caller's handler, so RequestRecovery drops its cached copy of the
			// request before that handler runs.
			OnResponse														+= RequestRecovery.Inst.Delete;

			if (on_send_func != null)
			{
				OnSend														+= on_send_func;
			}
			if (on_response_func != null)
			{
				OnResponse													+= on_response_func;
			}
		}

		/// <summary>
		/// Removes the RequestRecovery delete handler as well as the caller's handlers.
		/// </summary>
		public		void			ClearHandler()
		{
			OnSend															= null;
			OnResponse														= null;
		}

		public		void			Dispose()
		{
			OnSend															= null;
			OnResponse														= null;

			tagId															= null;
			action															= null;
		}

		/// <summary>
		/// For action "login", tag "main" and index 7, UniqueKey is "login.main@7" and TagKey is
		/// "main@7".
		/// </summary>
		public	string		UniqueKey										{ get { return BuildUniqueKey(action, TagID, requestIndex); } }
		public	string		TagKey											{ get { return BuildTagKey(TagID, requestIndex); } }

		static	string		BuildTagKey(string tag_id, long request_index)
		{
			return string.Format("{0}@{1}", tag_id, request_index);
		}
		public static string BuildUniqueKey(string action, string tag_id, long request_index)
		{
			return string.Format("{0}.{1}", action, BuildTagKey(tag_id, request_index));
		}
		/// <summary>
		/// Reverses BuildTagKey: "main@7" gives "main" and 7. A tag id must not contain '@', and a
		/// non-numeric index leaves request_index at 0.
		/// </summary>
		public static void ParseTagKey(string tagkey, out string tag_id, out long request_index)
		{
			string[] separator								= tagkey.Split('@');
			
			Debugx.Assert(separator.Length == 2);

			tag_id											= separator[0];
			long.TryParse(separator[1], out request_index);
		}

		/// <summary>
		/// Equality compares UniqueKey, so two separate contexts with the same action, tag and
		/// index are equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is RequestContext))
			{
				return false;	
			}
			
			RequestContext a								= (RequestContext)obj;

			return (UniqueKey == a.UniqueKey);
		}
		
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		
		public void									InvokeOnSend(Request r)
		{
			if (OnSend != null)
			{
				OnSend(r);
			}
		}
		
		public void									InvokeOnResponse(Response res)
		{
			if (OnResponse != null)
			{
				OnResponse(res);
			}
		}
		
		/// <summary>
		/// Two nulls are equal. A null on the left against an object is unequal, and a null on the
		/// right fails the type test in Equals.
		/// </summary>
		public static bool							operator == (RequestContext a, RequestContext b)
		{
			if (ReferenceEquals(a, null))
			{
				return ReferenceEquals(b, null);
			}
			return a.Equals(b);
		}
		public static bool							operator !=(RequestContext a, RequestContext b)
		{
			return !(a == b);
		}
	}

	public class			Request
	{
		/// <summary>
		/// Set by Call. ChangeShotLoadingCount and DispatchResponse check it to decrease the
		/// loading counter only for requests that raised it.
		/// </summary>
		private bool				useShotLoading;
		private RequestContext		context;
		private Hashtable			parameters;
		
		public	bool				UseShotLoading								{ get { return useShotLoading; } }
		public	RequestContext		Context										{ get { return context; } }
		public	Hashtable			Parameters									{ get { return parameters; } }
		
		internal Request(RequestContext context, Hashtable parameters)
		{
			this.context							= context;
			this.parameters							= parameters;
		}
		
		/// <summary>
		/// Only enqueues the request; the actual send happens in a later Update once the batch
		/// timer runs out.
		/// </summary>
		public void				Call(bool use_shot_loading = true)
		{
			NetCommunicator.Call(this);

			if (use_shot_loading)
			{
				ShotLoading.Shared.Increase();
			}
			
			useShotLoading							= use_shot_loading;
		}

		/// <summary>
		/// Builds one element of the "actions" array: the action name, the tag key as "id", and the
		/// caller's parameter table.
		/// </summary>
		public Hashtable		ToRequestJsonHash()
		{
			Hashtable t										= new Hashtable();
			
			t.Add(kPROTOCOL_ACTION, Context.Action);
			t.Add(kPROTOCOL_ACTION_ID, Context.TagKey);
			t.Add(kPROTOCOL_ACTION_PARAMETERS, Parameters);
			
			return t;
		}

		/// <summary>
		/// Empties the parameter table in place, so the Hashtable given to NewRequest is cleared
		/// too.
		/// </summary>
		public void				Dispose()
		{
			if (context != null)
			{
				context.Dispose();
			}
			context													= null;
			
			if (parameters != null)
			{
				parameters.Clear();
			}
			parameters												= null;
		}
	};
	
	/// <summary>
	/// A struct, so each assignment copies it; RetryRequest changes its own copy, which
	/// CO_SendAndReceive writes back into sendedContextTable.
	/// </summary>
	public struct			SendContext
	{
		public	long			sendID;
		public	List<Request>	requests;
		public	int				tryCount;

		/// <summary>
		/// Example: tryCount 0 and 1 allow a retry; at 2 RetryRequest shows the popup instead.
		/// </summary>
		public	bool			EnableRetry										{ get { return (tryCount < _kAUTO_RETRY_MAX); } }
		
		/// <summary>
		/// Drops the list reference only; the requests themselves are not disposed here.
		/// </summary>
		public void				Dispose()
		{
			sendID														= -1;
			requests													= null;
		}

		public override string ToString()
		{
			// Prints, for example, "[SendContext] id:3 2 requests".
			return string.Format("[SendContext] id:{0} {1} requests", sendID, requests.Count);
		}
	}
	
	public class			Response
	{
		public	Request			request;
		private	bool			isSucceed;
		private	Hashtable		jsonHash;
		
		public	RequestContext	Context										{ get { return request.Context; } }
		public	bool			IsSucceed									{ get { return isSucceed; } }
		public	Hashtable		JsonHash									{ get { return jsonHash; } }
		
		internal Response(Request request, bool is_succeed, Hashtable json_hash)
		{
			this.request													= request;
			this.isSucceed													= is_succeed;
			this.jsonHash													= json_hash;
		}
		/// <summary>
		/// Disposes the request, which clears its context handlers and parameters; handlers must
		/// not keep the response after it returns.
		/// </summary>
		public void				Dispose()
		{
			if (request != null)
			{
				request.Dispose();
			}
			request			= null;
		}

		public override string ToString()
		{
			return string.Format("[Response: Context={0}, IsSucceed={1}, JsonHash={2}]", Context, IsSucceed, Procurios.Public.JSON.JsonEncode(JsonHash, false));
		}
	};

    //Request queue
    List<Request>							queuedRequest					= new List<Request>();
    /// <summary>
    /// Requests sent and awaiting a reply, keyed by UniqueKey. Both failure paths remove a batch's
    /// keys so that a resend can add them again.
    /// </summary>
    Dictionary<string, Request>				runningRequests					= new Dictionary<string, Request>();

	/// <summary>
	/// Batches in flight or awaiting a retry, keyed by sendID. An entry is kept while a retry or
	/// reconnect popup is pending and removed otherwise.
	/// </summary>
	Dictionary<long, SendContext>			sendedContextTable				= new Dictionary<long, SendContext>();
	
	/// <summary>
	/// Reset for each new batch in SendQueuedRequests and raised on each unreachable attempt in
	/// CO_SendAndReceive.
	/// </summary>
	private int								_internetReachabilityCount		= 0;

    static long								sendId							= 0;

    /// <summary>
    /// Delay after the first queued request before the batch is sent, so calls made in the same
    /// short window share one POST.
    /// </summary>
    public const float						kSEND_DELAY_SEC					= .1f;


    public const string						kPROTOCOL_POST_DATA_FIELD		= "data";
	public const string						kPROTOCOL_POST_ID_FIELD			= "playerid";
	/// <summary>
	/// Holds the same text as kPROTOCOL_SESSION, which is the key the reply uses to return the
	/// session.
	/// </summary>
	public const string						kPROTOCOL_POST_SESSION_FIELD	= "sessionid";
    public const string						kPROTOCOL_ACTION_GROUP			= "actions";
    public const string						kPROTOCOL_ACTION				= "action";
    public const string						kPROTOCOL_ACTION_ID				= "id";
    public const string						kPROTOCOL_ACTION_PARAMETERS		= "params";
    public const string						kPROTOCOL_RESPONSE_STATUS		= "status";
	public const string						kPROTOCOL_SESSION				= "sessionid";
	public const string						kPROTOCOL_BATTLE_TOKEN			= "token";

    /// <summary>
    /// Updated by DispatchResponse from any reply entry that carries a session. While it is empty,
    /// the POST holds no session or player id.
    /// </summary>
    static string							sessionKey						= string.Empty;

    /// <summary>
    /// Global listener raised for every matched reply, before that request's own OnResponse.
    /// </summary>
    public	event		ResponseDelegate	OnResponse						= null;

    // 패킷이 정상적으로 통신이 되었다 
    public	event		VoidDelegate		OnRecieved						= null;

    // 인터넷 연결이 되지 않음
    public	event		VoidDelegate		OnInternetNotReachable			= null;

    static	NetCommunicator					_shared							= null;
    public static NetCommunicator			Shared							{ get { return _shared; } }

    public static string					SessionKey						{ get { return sessionKey; } set { sessionKey = value; } }

	/// <summary>
	/// Status of the last reply entry IsValidSession read; OnSessionOutPopup reads it right after a
	/// session failure.
	/// </summary>
	private string							_sessionStatus					= string.Empty;

    /// <summary>
    /// Accumulates frame time only while requests are queued; reset to 0 on each send.
    /// </summary>
    float									elapsedSendSec					= 0;

    private void Awake()
    {
        //Singleton
        if (_shared != null)
        {
            // Destroys the earlier NetCommunicator component, not its GameObject, so the newest
            // instance becomes Shared.
            DestroyImmediate(_shared);
        }

        _shared						= this;

		ForceClearErrorEvent();

		ServerError.Shared.Init();
    }

    private void Update()
    {
        AdvanceSend(Time.deltaTime);
    }

    /// <summary>
    /// Only builds the request; the context's index is assigned here, and nothing is sent until
    /// Call.
    /// </summary>
    public static Request	NewRequest(string action_name, Hashtable parameters, string tag_id, RequestDelegate on_send_func = null, ResponseDelegate on_response_func = null)
    {
        RequestContext	context		= new RequestContext(action_name, tag_id, on_send_func, on_response_func);
        Request			r			= new Request(context, parameters);

        return r;
    }

    /// <summary>
    /// A null request is ignored.
    /// </summary>
    public void					CallRequest(Request r)
    {
        if (r == null)
        {
            return;
        }
        
        queuedRequest.Add(r);
    }

    /// <summary>
    /// Needs Shared to be set, so it only works after some instance's Awake has run.
    /// </summary>
    public static void			Call(Request r)
    {
		Shared.CallRequest(r);
	}

    /// <summary>
    /// Example: at 60 fps, deltaTime is about 0.0167 s, so a queue is sent after about six or seven
    /// frames.
    /// </summary>
    void				AdvanceSend(float dt_sec)
    {
        if (queuedRequest.Count <= 0)
        {
            return;
        }

        elapsedSendSec	+= dt_sec;
        if (elapsedSendSec >= kSEND_DELAY_SEC)
        {
            elapsedSendSec = 0;
            SendQueuedRequests();
        }
    }

    /// <summary>
    /// The queue is cleared right away, so calls made while this batch is on the wire form the next
    /// batch.
    /// </summary>
    void				SendQueuedRequests()
    {
		_internetReachabilityCount	= 0;

		List<Request>	requests	= queuedRequest.Clone();
        
        queuedRequest.Clear();

		// Started by name so the SendContext can be passed as the coroutine argument.
		StartCoroutine("CO_SendAndReceive",
		new SendContext
		{
			sendID					= GetNextSendIDandIncrease(),
			requests				= requests
		});
    }
	
	/// <summary>
	/// Disposes only queued requests. Clearing the table makes any later RetryRequest for a cleared
	/// batch return early.
	/// </summary>
	public void			ForceClearContexts()
	{
		foreach (Request r in queuedRequest)
		{
			r.Dispose();
		}
		
		queuedRequest.Clear();
		sendedContextTable.Clear();
	}

	public void			ForceClearErrorEvent()
	{
		this.OnError							= null;
		this.OnInternetNotReachable				= null;
	}

    long GetNextSendIDandIncrease()
    {
        return ++sendId;
    }

	/// <summary>
	/// Works on the stored copy looked up by sendID, not on c. Trace: a first failure takes
	/// tryCount from 0 to 1 and resends, a second takes it to 2, and a third shows the OK/Cancel
	/// popup.
	/// </summary>
	void				RetryRequest(SendContext c, string error = "")
	{
		LogWarning(string.Format("RetryRequest\nerror : {0}", error));
		
		if (!sendedContextTable.ContainsKey(c.sendID))
		{
			return;
		}
		
		SendContext			_sendedContext		= sendedContextTable[c.sendID];

		if (_sendedContext.requests == null || _sendedContext.requests.Count == 0)
		{
			LogWarning("NO LAST-REQUESTs");
			return;
		}
		
		if (_sendedContext.EnableRetry)
        {
			++_sendedContext.tryCount;
            NativeHelper.Inst.Toast(string.Format("{0} ( {1} / {2} )",
							DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_DISCONNECT_TITLE"),
							_sendedContext.tryCount,
							_kAUTO_RETRY_MAX));

			// The lambda captures the local copy with the raised tryCount; CO_SendAndReceive
			// stores it back into the table, which keeps the count for later failures.
			MuInterval.SetUnique((int runcount) => { StartCoroutine("CO_SendAndReceive", _sendedContext); }, _kRETRY_DELAY, 1, false);
        }
		else
		{
			lcLogNCrash.sendInfo(error);
	        SimpleMessageBoxPopup s = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage, true).GetComponent<SimpleMessageBoxPopup>();

	        s.TitleStr				= DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_DISCONNECT_TITLE");
	        s.MessageStr			= DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_DISCONNECT_DESC");
	        s.OkStr					= DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_DISCONNECT_BUTTON");
	        s.CancelStr				= DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_DISCONNECT_RESTART_BTN");
	        s.CurrentStyle			= SimpleMessageBoxPopup.Style.OK_CANCEL;

	        // Lowers the loading counter while the popup waits; choosing OK raises it again before
	        // the resend.
	        ChangeShotLoadingCount(c, false);
	        
			s.OnClose += (p, result) =>
				{
					p.Exit();

					switch (result)
					{
					case PopupResult.OK:
						{
							ChangeShotLoadingCount(c, true);
							// Resets the count on the captured copy, so a resend the user approves
							// gets two new automatic retries.
							_sendedContext.tryCount	= 0;
							StartCoroutine("CO_SendAndReceive", _sendedContext);
						}	break;
					case PopupResult.CANCEL:
						{
                            ForceClearContexts();
                            // Cancel drops all queued and pending batches and sends the game back
                            // to the title scene.
                            GlobalSceneManager.Shared.CurrentSceneType = SceneType.TITLE;
						}	break;

					default: break;
					}
				};
		}
    }

	/// <summary>
	/// Touches only requests whose UseShotLoading is set, matching the Increase made in
	/// Request.Call.
	/// </summary>
	void				ChangeShotLoadingCount(SendContext c, bool increase)
	{
		foreach (Request r in c.requests)
		{
			if (r.UseShotLoading)
			{
				if (increase)
				{
					ShotLoading.Shared.Increase();
				}
				else
				{
					ShotLoading.Shared.Decrease();
				}
			}
		}
	}

	IEnumerator			CO_SendAndReceive(SendContext send_context)
	{
		// Waits one frame before sending anything.
		yield return null;

		LogWarning(string.Format("[NET]Send Requests : {0}\n{1}:{2}/{3}", send_context, Application.internetReachability, _internetReachabilityCount, _kINTERNET_REACHABILITY_MAX));
		
		// Overwrites any earlier entry for the same sendID, so on a retry the table holds the copy
		// with the latest tryCount.
		sendedContextTable[send_context.sendID]		= send_context;

		bool					is_remove_send_context	= true;
		

		for (int i = 0, max = send_context.requests.Count; i < max; ++i)
		{
			// Runs on every attempt, retries included; the RequestRecovery delete handler on each
			// context removes the entry when its reply is dispatched.
			RequestRecovery.Inst.Cache(send_context.requests[i]);
		}

		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			// Post-increment: counts 0 through 3 show the popup and the fifth unreachable attempt
			// raises the event. The batch is then removed at the end.
			if (_internetReachabilityCount++ > _kINTERNET_REACHABILITY_MAX)
			{
				if (OnInternetNotReachable != null)
				{
					OnInternetNotReachable();
				}
			}
			else
			{
				// Keeps the table entry because the popup's OK resends this same batch.
				is_remove_send_context				= false;

				SimpleMessageBoxPopup s = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage, true).GetComponent<SimpleMessageBoxPopup>();

				s.TitleStr							= DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_DISCONNECT_TITLE");
				s.MessageStr						= DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_DISCONNECT_DESC");
				s.OkStr								= DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_DISCONNECT_BUTTON");
				s.CurrentStyle						= SimpleMessageBoxPopup.Style.CONFIRM;
				
				s.OnClose							+= (p, result) =>
					{
						p.Exit();
						
						switch (result)
						{
						case PopupResult.OK:
							{
								StartCoroutine("CO_SendAndReceive", send_context);
							}	break;
						}
					};
			}
		}
		else
		{
			List<string>				keys				= new List<string>();
			
			for (int i = 0, max = send_context.requests.Count; i < max; ++i)
			{
				keys.Add(send_context.requests[i].Context.UniqueKey);
				
				runningRequests.Add(send_context.requests[i].Context.UniqueKey, send_context.requests[i]);				
				// OnSend fires on every attempt, so a resent batch raises it again.
				send_context.requests[i].Context.InvokeOnSend(send_context.requests[i]);
			}
			
			ArrayList					request_jsons		= new ArrayList();
			
			for (int i = 0, max = send_context.requests.Count; i < max; ++i)
			{
				request_jsons.Add(send_context.requests[i].ToRequestJsonHash());
			}
			
			Hashtable					root_json			= new Hashtable();
			
			root_json.Add(kPROTOCOL_ACTION_GROUP, request_jsons);
			
			string						root_str			= Procurios.Public.JSON.JsonEncode(root_json, false);

			// Logs the plain body before encryption and masks the session as "****".
			Log(string.Format("{0}\nSession:{1}\nPlayerID:{2}", root_str, string.IsNullOrEmpty(sessionKey) ? string.Empty : "****", LocalDatabase.UUID));

            root_str = WELROFEN.Security.Cryptography.Inst.AESEncrypt256(root_str, _kAES_ENC_KEY, _kAES_ENC_IV);
			WWWForm						post				= new WWWForm();
			
			post.AddField(kPROTOCOL_POST_DATA_FIELD, root_str);
			// Session and player id are sent only once a session key exists.
			if (!String.IsNullOrEmpty(sessionKey))
			{
				post.AddField(kPROTOCOL_POST_SESSION_FIELD, sessionKey);
				post.AddField(kPROTOCOL_POST_ID_FIELD, LocalDatabase.UUID);
			}
			
			using (WWW							www					= new WWW(Config.ServerUrl, post))
			{
				float						sum					= 0;
				// Polls each frame until the download is done, an error appears, or summed
				// deltaTime reaches NetworkTimeOut.
				while (!www.isDone && string.IsNullOrEmpty(www.error) && sum < GlobalSettingData.Shared.NetworkTimeOut)
				{
					sum				+= Time.deltaTime;
					yield return 0;
				}
				
				bool						is_failed			= false;
				bool						isValidSession		= true;
				string						www_error			= null;

				// Reaching the limit counts as a timeout even if the download finished in that
				// same frame.
				bool						isTimeOut			= sum >= GlobalSettingData.Shared.NetworkTimeOut;

				if (!isTimeOut && string.IsNullOrEmpty(www.error))
				{
					// An empty body counts as a failure; www_error stays null, so RetryRequest
					// gets an empty message.
					if (string.IsNullOrEmpty(www.text))
					{
						isValidSession							= true;
						is_failed								= true;
					}
					else
					{
						Hashtable							rootJson			= null;
						isValidSession									= IsValidSession(www.text, out rootJson);
						if (isValidSession)
						{
							// Returns false when IsValidSession produced no table, so a reply that
							// could not be decoded ends up here and is retried.
							if (!DispatchResponse(rootJson))
							{
								is_failed								= true;
								www_error								= string.Format("SERVER_ERROR:{0}", www.error);
								LogWarning(www_error);
								foreach (string k in keys)
								{
									runningRequests.Remove(k);
								}
							}
						}	
						else
						{
							// No retry and no OnRecieved; the batch is removed at the end because
							// is_remove_send_context is still true.
							OnSessionOutPopup();
						}
					}
				}
				else
				{
					is_failed								= true;
					www_error								= string.Format("SERVER_ERROR:{0}\nTimeout:{1}", www.error, isTimeOut);
					LogWarning(www_error);

					foreach (string k in keys)
					{
						runningRequests.Remove(k);
					}
				}
				
				if (isValidSession)
				{
					if (is_failed)
					{
						// Must run while the table entry still exists, because RetryRequest looks
						// the batch up by sendID.
						RetryRequest(send_context, www_error ?? string.Empty);
						is_remove_send_context					= false;
					}
					else
					{
						if (OnRecieved != null)
						{
							OnRecieved();
						}
					}
				}
			}

		}
		
		if (is_remove_send_context)
		{
			sendedContextTable.Remove(send_context.sendID);
			send_context.Dispose();
		}
	}

	/// <summary>
	/// Returns false only for a session error status. Every other outcome, including text that
	/// cannot be decoded, returns true, and rootJson is set only when an "actions" array was found.
	/// It first tries plain JSON, then AES-decrypts and decodes again. An exception from the
	/// decrypt step leaves obj null.
	/// </summary>
	bool 				IsValidSession(string response_rawstr, out Hashtable rootJson)
	{
		_sessionStatus												= string.Empty;
		
		if (string.IsNullOrEmpty(response_rawstr))
		{
			rootJson												= null;
			return true;
		}
		
		bool success												= false;
        object obj                                                  = Procurios.Public.JSON.JsonDecode(response_rawstr, ref success);
		if ( ! success )
		{
            try
            {
                response_rawstr = WELROFEN.Security.Cryptography.Inst.AESDecrypt256(response_rawstr, _kAES_DEC_KEY, _kAES_DEC_IV);
                obj = Procurios.Public.JSON.JsonDecode(response_rawstr);
            }
            catch (Exception)
            {
            }
		}
		
		Log(response_rawstr);

		if (obj == null)
		{
			rootJson												= null;
			return true;
		}
		
		rootJson													= obj as Hashtable;
		if (rootJson == null || !rootJson.ContainsKey(kPROTOCOL_ACTION_GROUP))
		{
			rootJson												= null;
			return true;
		}
		
		ArrayList					actionGroup				= rootJson[kPROTOCOL_ACTION_GROUP] as ArrayList;
		if (actionGroup == null)
		{
			rootJson												= null;
			return true;
		}
		
		int							source_count			= actionGroup.Count;
		
		for (int i = 0; i < source_count; ++i)
		{
			Hashtable					action_result_hash		= actionGroup[i] as Hashtable;
			
			if (action_result_hash == null)
			{
				continue;
			}
			
			if (action_result_hash.ContainsKey(kPROTOCOL_RESPONSE_STATUS))
			{
				_sessionStatus										= action_result_hash[kPROTOCOL_RESPONSE_STATUS] as string;

				// Substring match; the first entry with such a status returns at once and leaves
				// its text in _sessionStatus for OnSessionOutPopup.
				if (_sessionStatus.Contains("ERROR_SESSION_NO_SESSIONID")
					|| _sessionStatus.Contains("ERROR_SESSION_EXPIRED")
					|| _sessionStatus.Contains("ERROR_SESSION_CHANGED")
				)
				{
					return false;
				}
			}
		}
		
		return true;
	}

	/// <summary>
	/// Exits the loading overlay first. Both the missing-session and expired codes show the expired
	/// message, and every case shuts down through ServerError.ErrorHandler.ShutDown.
	/// </summary>
	void				OnSessionOutPopup()
	{
		// Session in-valid
		ShotLoading.Shared.Exit();

		switch(_sessionStatus)
		{
		case "ERROR_SESSION_CHANGED":
			ServerError.CreateErrorPopup(
				DynamicTextLocaleDefinition. GetCurrentLocaleText("TEXT_ERROR_TITLE"),
				DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_OTHER_LOGIN"),
				DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
				DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
				SimpleMessageBoxPopup.Style.ERROR,
				ServerError.ErrorHandler.ShutDown);	break;
		case "ERROR_SESSION_NO_SESSIONID":
			ServerError.CreateErrorPopup(
				DynamicTextLocaleDefinition. GetCurrentLocaleText("TEXT_ERROR_TITLE"),
				DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_SESSION_EXPIRED"),
				DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
				DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
				SimpleMessageBoxPopup.Style.ERROR,
				ServerError.ErrorHandler.ShutDown);	break;
		case "ERROR_SESSION_EXPIRED":
			ServerError.CreateErrorPopup(
				DynamicTextLocaleDefinition. GetCurrentLocaleText("TEXT_ERROR_TITLE"),
				DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_SESSION_EXPIRED"),
				DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
				DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
				SimpleMessageBoxPopup.Style.ERROR,
				ServerError.ErrorHandler.ShutDown);	break;
		}
	}
	
	/// <summary>
	/// Rebuilds each entry's unique key from its action and id and dispatches it to the matching
	/// running request. Unmatched entries are skipped, and the method returns true whenever an
	/// actions array exists, even if nothing matched.
	/// </summary>
	bool 				DispatchResponse(Hashtable rootJson)
	{
		if (rootJson == null)
		{
			return false;
		}
		
		ArrayList					actionGroup			= rootJson[kPROTOCOL_ACTION_GROUP] as ArrayList;
		if (actionGroup == null)
		{
			return false;
		}
		
		Log("[NET]Received Responses: " + actionGroup.Count);
		
		for (int i = 0, max = actionGroup.Count; i < max; ++i)
		{
			Hashtable					action_result_hash	= actionGroup[i] as Hashtable;
			
			if (action_result_hash == null)
			{
				continue;
			}
			
			Debugx.Assert(action_result_hash.ContainsKey(kPROTOCOL_ACTION)
				&& action_result_hash.ContainsKey(kPROTOCOL_ACTION_ID)
				&& action_result_hash.ContainsKey(kPROTOCOL_RESPONSE_STATUS));

			string						unique_key			= null;
			long						req_index			= 0;
			string						tag_id				= null;

			RequestContext.ParseTagKey(action_result_hash[kPROTOCOL_ACTION_ID] as string, out tag_id, out req_index);
			unique_key										= RequestContext.BuildUniqueKey(action_result_hash[kPROTOCOL_ACTION] as string, tag_id, req_index);
			
			// Taken from any entry that carries it, even one that matches no running request.
			if (action_result_hash.Contains(kPROTOCOL_SESSION))
			{
				sessionKey	= action_result_hash[kPROTOCOL_SESSION] as String;
			}

			if (runningRequests.ContainsKey(unique_key))
			{
				// Case-insensitive: "SUCCESS" and "Success" both count; any other status still
				// produces a response, marked failed.
				bool						is_succeed			= (action_result_hash[kPROTOCOL_RESPONSE_STATUS] as string).ToLower() == "success";

				if (action_result_hash.ContainsKey(kPROTOCOL_BATTLE_TOKEN))
				{
					NetHelper.SetBattleToken(action_result_hash[kPROTOCOL_BATTLE_TOKEN] as string);
				}

				Response					res					= new Response(runningRequests[unique_key], is_succeed, action_result_hash);
				
				try
				{
					// The loading Decrease sits in the same try, after the global listener.
					if (Shared.OnResponse != null)
					{
						Shared.OnResponse(res);
					}

					if (runningRequests[unique_key].UseShotLoading)
					{
						ShotLoading.Shared.Decrease();
					}
				}
				catch (Exception e)
				{
					Debug.LogError("[NetCommunicator]OnResponse.Dispatch Exception\n" + e);
				}

				// A separate try, so the request's own handlers run even if the global listener
				// threw.
				try
				{
					res.Context.InvokeOnResponse(res);
				}
				catch (Exception ex)
				{
					Debug.LogError("[Response]Dispatch Exception\n" + ex);
				}

				// Tears down the request and its context once both listeners are done.
				res.Dispose();
			}
		}
		
		return true;
	}

	/// <summary>
	/// Logs only when Config.ShouldLogNet is set. Messages under 1000 chars are logged whole, those
	/// up to 9999 in 1000-char pieces, and longer ones are replaced by a notice.
	/// </summary>
	public void			Log(string msg) 
	{
		if (!Config.ShouldLogNet)
		{
			return;
		}
		
		if (msg.Length < 1000)
		{
			Debug.Log(msg);
		}
		else if (msg.Length < 10000)
		{
			String[]		chopped_msg			= Chop(msg, 1000);
			
			foreach (String c in chopped_msg)
			{
				Debug.Log(c);
			}
		}
		else
		{
			Debug.Log("string length is too long");
		}
	}
	
	public String[]		Chop(String value, int length)
	{
		int				valueLength 		= value.Length;
		// Ceiling division: 2500 chars in pieces of 1000 gives 3. valueLength falls 2500, 1500,
		// 500, so the pieces are 1000, 1000 and 500 chars long.
		int				chopCount 			= (valueLength + length - 1) / length;
		String[]		results 			= new String[chopCount];
		
		for(int i = 0; i < chopCount; i++)
		{
			results[i]					= value.Substring(i * length, Mathf.Min(length, valueLength));
			valueLength					-= length;
		}
		
		return results;
	} 

	/// <summary>
	/// Logs whole below 5000 chars and in 1000-char pieces up to 9999; longer messages are dropped
	/// without a notice.
	/// </summary>
	public void			LogWarning(string msg) 
	{
		if (!Config.ShouldLogNet)
		{
			return;
		}
		
		if (msg.Length < 5000)
		{
			Debug.LogWarning(msg);
		}
		else if (msg.Length < 10000)
		{
			String[]		chopped_msg			= Chop(msg, 1000);
			
			foreach (String c in chopped_msg)
			{
				Debug.LogWarning(c);
			}
		}
	}
};
